using System;
using System.Security;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Exceptions
{
    //Necessario o serializable nesta Exception para que ela seja reconhecida
    //e a mesma seja capturada pelo cliente para que o mesmo faça o tratamento adequado
    [Serializable]
    public class LicenseException : UnauthorizedAccessException
    {
        /// <summary>
        /// Left at the enum default by the constructors that do not take a status.
        /// </summary>
        public LicenseStatusTypeEnum LicenseStatusTypeEnum { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// Construtor Padrão
        /// </summary>
        /// <param name="message">Mensagem de detalhes do erro</param>
        public LicenseException(string message, int userId)
            : base(message)
        {
            this.UserId = userId;
        }

        /// <summary>
        /// Construtor Padrão
        /// </summary>
        /// <param name="message">Mensagem de detalhes do erro</param>
        /// <param name="inner">Exceção interna que ocasionou o erro</param>
        public LicenseException(string message, Exception inner, int userId)
            : base(message, inner)
        {
            this.UserId = userId;
        }


        /// <summary>
        /// Construtor Padrão
        /// </summary>
        public LicenseException(string message, LicenseStatusTypeEnum licenseStatusTypeEnum, int userId)
            : base(message)
        {
            this.UserId = userId;
            this.LicenseStatusTypeEnum = licenseStatusTypeEnum;
        }
    }
}
