using System;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// Version of the food library: MatrizVersion, then NutrientVersion, with the separators its
    /// CSV text is written with.
    /// </summary>
    public class FoodUpdate : Update
    {
        public int NutrientVersion { get; set; }

        public string DecimalSeparator { get; set; }

        public string GroupSeparator { get; set; }

        public string ListSeparator { get; set; }

        public override String GetName()
        {
            return String.Format("{0} {1}.{2}", Resources.Languages.StringsWords.Foods, MatrizVersion, NutrientVersion);
        }

        /// <summary>
        /// Returns true only when newVersion is strictly newer, comparing MatrizVersion, then
        /// NutrientVersion; for example, 2.9 against 3.0 is true, and equal versions give false.
        /// </summary>
        public override bool CheckNewUpdate(Update newVersion)
        {
            if (newVersion == null)
            {
                return false;
            }
            if (this.MatrizVersion < newVersion.MatrizVersion)
            {
                return true;
            }
            var foodUpdate = newVersion as FoodUpdate;
            if (foodUpdate != null && this.MatrizVersion == foodUpdate.MatrizVersion && this.NutrientVersion < foodUpdate.NutrientVersion)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the other copy (the server's) is newer than this one.
        /// </summary>
        public bool IsOutdated(FoodUpdate other)
        {
            return CheckNewUpdate(other);
        }
    }
}
