using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// Base of every model: the row checkbox state, the total row count of a paged query (carried
    /// on each row) and the change a repository must apply to a child row.
    /// </summary>
    public class EntryModel
    {
        public EntryModel()
        { }

        public bool IsSelected { get; set; }

        public int TotalRows { get; set; }

        public RepositoryMethodEnum RepositoryMethod { get; set; }
    }
}
