/*
 * Declares storing a FoodUpdate through DoBackup or Create and reading one through Get.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Models;

    public interface IFoodUpdateService
    {
        void DoBackup(FoodUpdate backup);

        FoodUpdate Get();

        void Create(FoodUpdate foodUpdate);
    }
}
