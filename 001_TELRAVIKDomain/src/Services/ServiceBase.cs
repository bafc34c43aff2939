/*
 * Abstract base shared by the domain services; it holds no state or members.
 */
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.Services
{
    public abstract class ServiceBase
    {

   
        protected ServiceBase()
        {
         }
    }
}
