using System;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// Version of the nutritional restriction defaults; each new version raises RestrictionVersion
    /// by one.
    /// </summary>
    public class NutritionalRestrictionsUpdate : Update
    {
        public int RestrictionVersion { get; set; }

        public override String GetName()
        {
            return String.Format("{0} {1}", Resources.Languages.StringsWords.LevelsNutritions, RestrictionVersion);
        }

        /// <summary>
        /// Returns true only when newVersion has a higher RestrictionVersion.
        /// </summary>
        public override bool CheckNewUpdate(Update newVersion)
        {
            var restrictionsUpdate = newVersion as NutritionalRestrictionsUpdate;
            return restrictionsUpdate != null && this.RestrictionVersion < restrictionsUpdate.RestrictionVersion;
        }

        /// <summary>
        /// True when the other copy (the server's) is newer than this one.
        /// </summary>
        public bool IsOutdated(NutritionalRestrictionsUpdate other)
        {
            return CheckNewUpdate(other);
        }
    }
}
