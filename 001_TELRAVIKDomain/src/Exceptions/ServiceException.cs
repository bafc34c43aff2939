using System;

namespace TELRAVIK.Domain.Exceptions
{
    /// <summary>
    /// padrao: http://msdn.microsoft.com/en-us/library/system.exception(VS.80).aspx
    /// Exception lançada por qualquer camada da aplicação quando ocorrer problemas que violem as regras de negócio.
    /// </summary>
    [Serializable()]
    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message) { }

        public ServiceException(string message, Exception inner) : base(message, inner) { }
    }
}
