/*
 * Stores a CryptographyKeyDTO; Get and Delete take no key or id argument.
 */
using TELRAVIK.Domain.DTO;

namespace TELRAVIK.Domain.Repository
{
    public interface ICryptographyKeyRepository
    {
        void Create(CryptographyKeyDTO cryptographyKey);
        CryptographyKeyDTO Get();
        void Delete();
    }
}
