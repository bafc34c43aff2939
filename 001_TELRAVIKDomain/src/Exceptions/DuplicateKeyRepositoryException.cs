using System;

namespace TELRAVIK.Domain.Exceptions
{
    /// <summary>
    /// padrao: http://msdn.microsoft.com/en-us/library/system.exception(VS.80).aspx
    /// Exceção lançada por qualquer camada da aplicação quando tenta inserir uma entidade com chave duplicada
    /// </summary>
    [Serializable()]
    public class DuplicateKeyRepositoryException : RepositoryException
    {
        /// <summary>
        /// Derives from RepositoryException, so generic repository handlers also catch it.
        /// </summary>
        public DuplicateKeyRepositoryException(string message)
            : base(message) { }

        public DuplicateKeyRepositoryException(string message, Exception inner)
            : base(message, inner) { }
    }
}
