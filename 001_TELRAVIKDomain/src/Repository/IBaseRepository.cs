namespace TELRAVIK.Domain.Repository
{
    /// <summary>
    /// Marker interface of the repository contracts in Repository.Contracts.
    /// </summary>
    public interface IBaseRepository
    {
    }
}
