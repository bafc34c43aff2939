namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// The values are HRESULTs as reported by IOException.HResult, and they are negative because
    /// they exceed the int range as unsigned.
    /// </summary>
    public enum IOExceptionEnum
    {
        /// <summary>
        /// THe disk is full.
        /// </summary>
        ErrorHandleDiskFull = -2147024857,
        /// <summary>
        /// There is not enough space on the disk.
        /// </summary>
        ErrorDiskFull = -2147024784,
        /// <summary>
        /// Error because is locked for another process
        /// </summary>
        UsedByAnotherProcess = -2147024864
    }
}
