namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// Empty base model with only a parameterless constructor.
    /// </summary>
    public class BaseModel
    {
        public BaseModel()
        { }

    }
}
