using System;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Exceptions
{
    /// <summary>
    /// padrao: http://msdn.microsoft.com/en-us/library/system.exception(VS.80).aspx
    /// Exception lançada por qualquer camada da aplicação que acessa o banco de dados.
    /// </summary>
    [Serializable()]
    public class RepositoryException : Exception
    {
        public int ErrorCode { get; set; }

        public RepositoryException(string message)
            : base(message) { }

        /// <summary>
        /// Copies the SQLite error code when the inner error is a SQLiteException; otherwise
        /// ErrorCode stays 0.
        /// </summary>
        public RepositoryException(string message, Exception inner)
            : base(message, inner)
        {
            if (inner is SQLiteException)
            {
                ErrorCode = ((SQLiteException)inner).ErrorCode;
            }
        }
    }
}
