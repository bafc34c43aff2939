namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// One failed import row: the parsed model and the message to show. T has no constraint
    /// because ParseCSVException passes its own unconstrained type parameter.
    /// </summary>
    public class ErrorReportDTO<T>
    {
        public T Model { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
