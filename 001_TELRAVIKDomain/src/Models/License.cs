using System;

namespace TELRAVIK.Domain.Models
{
    using Enums;
    using Exceptions;

    /// <summary>
    /// Licence of one user: the dated status plus the last login and block details.
    /// </summary>
    public class License : EntryModel
    {
        public int Id { get; set; }

        /// <summary>
        /// Licença diz respeito a qual usuário
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Se a data inicial for futura, o status estará sempre inativo. Apartir da data inicial, o status passa a ser ativo
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Se a data final for passada, o status estará sempre expirado. E vice versa. Se a data final for nula, essa licença é vitalicia.
        /// </summary>
        public DateTime? FinishDate { get; set; }

        /// <summary>
        /// Controle o estado da licença. Este campo deve ser atualizado no momento do login
        /// </summary>
        public LicenseStatusTypeEnum LicenseStatusTypeEnum { get; set; }

        /// <summary>
        /// Data da criação da licença
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Qual usuario que  criou a licença
        /// </summary>
        public User UserCreated { get; set; }

        /// <summary>
        /// Data do último login
        /// </summary>
        public DateTime? LastLogin { get; set; }

        /// <summary>
        /// SerialNumber da máquina que realizou o último login
        /// </summary>
        public string LoginSerialNumber { get; set; }

        /// <summary>
        /// IP do último login
        /// </summary>
        public string IPLastLogin { get; set; }

        /// <summary>
        /// SerialNumber da máquina que bloqueou a licença
        /// </summary>
        public string BlockedSerialNumber { get; set; }

        /// <summary>
        /// IP de quem bloqueou a licença
        /// </summary>
        public string BlockedIP { get; set; }

        /// <summary>
        /// Data que a licença foi bloqueada
        /// </summary>
        public DateTime? BlockedDate { get; set; }
        /// <summary>
        /// tempo de vida do usuário referente ao formato do Sicbov (até quando o usuário pode permanecer sem entrar na internet)
        /// </summary>
        public string LifeTime { get; set; }

        /// <summary>
        /// Cronometro do tempo de vida do usuário sem internet
        /// </summary>
        public string LifeTimeClock { get; set; }

        /// <summary>
        /// Cronometro do tempo de vida do usuário sem internet inicializado em métodos de TimeSpan.
        /// Primeiramente serão iniciados em 00:00:00 no momento que o usuário entrar na internet
        /// </summary>
        public TimeSpan TSLifeTimeClock { get; set; }

        public void UpdateStatus()
        {
            // Only dated statuses are recalculated; any blocked status stays as it is.
            if (LicenseStatusTypeEnum == LicenseStatusTypeEnum.Active || LicenseStatusTypeEnum == LicenseStatusTypeEnum.Inactive || LicenseStatusTypeEnum == LicenseStatusTypeEnum.Expired)
            {
                // The start date check comes first, so a licence that has not started reads
                // Inactive even if its finish date is past.
                if (StartDate > DateTime.UtcNow)
                {
                    LicenseStatusTypeEnum = LicenseStatusTypeEnum.Inactive;
                    return;
                }

                // A null finish date makes this compare false, so the licence never expires.
                if (FinishDate < DateTime.UtcNow)
                {
                    LicenseStatusTypeEnum = LicenseStatusTypeEnum.Expired;
                    return;
                }

                LicenseStatusTypeEnum = LicenseStatusTypeEnum.Active;
            }
        }

        /// <summary>
        /// Any status, active or expired, is overwritten with BlockedBySerialNumber.
        /// </summary>
        public void Block(string serialNumber, string ip)
        {
            this.LicenseStatusTypeEnum = LicenseStatusTypeEnum.BlockedBySerialNumber;
            this.BlockedSerialNumber = serialNumber;
            this.BlockedDate = DateTime.UtcNow;
            this.BlockedIP = ip;
        }

        /// <summary>
        /// Records the time and IP only; the status is not changed here.
        /// </summary>
        public void Login(string ip)
        {
            this.LastLogin = DateTime.UtcNow;
            this.IPLastLogin = ip;
        }

        /// <summary>
        /// Only the two outdated blocks throw; BlockedBySerialNumber passes this check.
        /// </summary>
        public void CheckBlock()
        {
            if (LicenseStatusTypeEnum == LicenseStatusTypeEnum.BlockedOutdatedStatus)
            {
                throw new ValidationException("Licença bloqueada por falta de login online.");
            }

            if (LicenseStatusTypeEnum == LicenseStatusTypeEnum.BlockedOutdatedUpdate)
            {
                throw new ValidationException("Licença bloqueada por falta de atualização. Realize o login online e atualize a aplicação.");
            }
        }
    }
}
