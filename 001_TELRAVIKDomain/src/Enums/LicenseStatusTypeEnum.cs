using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Status da licença
    /// </summary>
    public enum LicenseStatusTypeEnum
    {
        /// <summary>
        /// Default
        /// </summary>
        [Description("Default")]
        Default = 0,
        /// <summary>
        /// Ativo
        /// </summary>
        [Description("Ativo")]
        Active,
        /// <summary>
        /// Inativo
        /// </summary>
        [Description("Inativo")]
        Inactive,
        /// <summary>
        /// Bloqueado
        /// </summary>
        [Description("Bloqueado")]
        Blocked,
        /// <summary>
        /// Expirado
        /// </summary>
        [Description("Expirado")]
        Expired,
        /// <summary>
        /// Bloqueado por cópias
        /// </summary>
        [Description("Bloqueado por Cópias")]
        BlockedBySerialNumber,
        /// <summary>
        /// Bloqueado por falta do Status Online
        /// </summary>
        [Description("Bloqueado por falta de status online")]
        BlockedOutdatedStatus,
        /// <summary>
        /// Bloqueado por falta de update online
        /// </summary>
        [Description("Bloqueado por falta de atualização")]
        BlockedOutdatedUpdate,
        /// <summary>
        /// Bloqueado por falta de login
        /// </summary>
        [Description("Bloqueado por falta de acesso")]
        NoLogin,
        /// <summary>
        /// Não definido: a query given it does not filter by status. No licence is stored with it.
        /// </summary>
        [Description("Não definido")]
        NotDefined = -1
    }
}
