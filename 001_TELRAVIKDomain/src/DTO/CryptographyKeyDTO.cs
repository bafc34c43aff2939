/*
 * Holds a key, IV and salt as plain strings, with no behaviour.
 */
namespace TELRAVIK.Domain.DTO
{
    public class CryptographyKeyDTO
    {
        public string Key { get; set; }
        public string IV { get; set; }
        public string Salt { get; set; }
    }
}
