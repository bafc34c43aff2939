using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// One attribute cell of a food row. Values computed for a blend, and every value of a blend
    /// component, are read-only.
    /// </summary>
    public class FoodAttributeDTO
    {
        public FoodAttributeDTO(FoodDTO foodDTO, FoodAttribute foodAttribute)
        {
            FoodDTO = foodDTO;
            FoodAttribute = foodAttribute;
        }

        public FoodDTO FoodDTO { get; }
        public FoodAttribute FoodAttribute { get; }
        public bool InputReadOnly { get; set; }
    }
}
