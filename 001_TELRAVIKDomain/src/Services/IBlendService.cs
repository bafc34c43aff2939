/*
 * Declares creating and deleting a Blend; it has no read members.
 */
namespace TELRAVIK.Domain.Services
{
	using TELRAVIK.Domain.Models;

	public interface IBlendService
	{
		void Create(Blend blend);
		void Delete(Blend blend);
	}
}
