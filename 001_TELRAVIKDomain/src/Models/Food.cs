using System.Collections.Generic;
using System.Globalization;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// A food of the library or of a formulation. FoodAttribute holds the formulation values
    /// (shares, limits, prices), FoodDefaultAttribute the library values, and Nutrient the nutrient
    /// amounts keyed by column name.
    /// </summary>
    public class Food : EntryModel
    {
        /// <summary>
        /// Column of the ELg total a diet gets from its foods' metabolizable energy; the energy
        /// restriction reads its result under this name.
        /// </summary>
        public const string EnergyGainColumnName = "ELg (Mcal/kg MS)";

        /// <summary>
        /// Column of the NDT total a ration or supplement gets from its foods' metabolizable
        /// energy.
        /// </summary>
        public const string NDTColumnName = "NDT (%)";

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Code of the food in the library.
        /// </summary>
        public string Number { get; set; }

        private string _viewerName;

        /// <summary>
        /// Name shown in the formulation; lists are sorted by it. A library food has none of its
        /// own and shows its Name.
        /// </summary>
        public string ViewerName
        {
            get { return _viewerName ?? Name; }
            set { _viewerName = value; }
        }

        public FoodCategory FoodCategory { get; set; }

        public IDictionary<FoodAttributeTypeEnum, FoodAttribute> FoodAttribute { get; set; }

        public IDictionary<FoodDefaultAttributeTypeEnum, FoodAttribute> FoodDefaultAttribute { get; set; }

        public IDictionary<string, FoodNutrient> Nutrient { get; set; }

        public Formulationn Formulationn { get; set; }

        public Mixer Mixer { get; set; }

        public User User { get; set; }

        /// <summary>
        /// Dry matter consumption of the food in the diet, as shown.
        /// </summary>
        public string DMCText { get; set; }

        /// <summary>
        /// Natural matter consumption of the food in the diet, as shown.
        /// </summary>
        public string NMCText { get; set; }

        /// <summary>
        /// NMCText read back as a number in the current culture; null when it is empty or not a
        /// number.
        /// </summary>
        public double? NMC
        {
            get
            {
                double value;
                if (!string.IsNullOrWhiteSpace(NMCText) && double.TryParse(NMCText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
                {
                    return value;
                }
                return null;
            }
        }

        /// <summary>
        /// Price per unit of dry matter, as UpdateDryMatterValue last set it.
        /// </summary>
        public double? DryMatterValue
        {
            get
            {
                FoodAttribute dryMatterValue = null;
                if (FoodAttribute != null && FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatterValue, out dryMatterValue))
                {
                    return dryMatterValue.Quantity;
                }
                return null;
            }
        }

        /// <summary>
        /// Identity of the food apart from its Id (a food copied into a formulation gets a new
        /// Id): its library code and its name.
        /// </summary>
        public string Unique()
        {
            return string.Format("{0}|{1}", Number, Name);
        }

        /// <summary>
        /// An existing entry keeps its instance and only takes the new quantity, so references to
        /// it see the update; a missing entry is added. The entry is typed and linked to this food.
        /// </summary>
        public void UpdateFoodAttribute(FoodAttributeTypeEnum foodAttributeTypeEnum, FoodAttribute foodAttribute)
        {
            if (this.FoodAttribute == null)
            {
                this.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
            }

            if (this.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
            {
                this.FoodAttribute[foodAttributeTypeEnum].Quantity = foodAttribute.Quantity;
            }
            else
            {
                this.FoodAttribute[foodAttributeTypeEnum] = foodAttribute;
            }

            this.FoodAttribute[foodAttributeTypeEnum].FoodAttributeType = foodAttributeTypeEnum;
            this.FoodAttribute[foodAttributeTypeEnum].Food = this;
            this.FoodAttribute[foodAttributeTypeEnum].UpdateValue();
        }

        public void UpdateFoodAttribute(FoodAttributeTypeEnum foodAttributeTypeEnum, double quantity)
        {
            UpdateFoodAttribute(foodAttributeTypeEnum, new FoodAttribute(quantity));
        }

        /// <summary>
        /// Price per unit of dry matter: the natural matter price over the dry matter percentage,
        /// e.g. 200 at 40% gives 500; 0 when the dry matter is zero or missing. Nothing is set
        /// when the food lacks either value.
        /// </summary>
        public void UpdateDryMatterValue()
        {
            FoodAttribute naturalMatterValue = null;
            FoodAttribute dryMatter = null;
            if (FoodAttribute != null
                && FoodAttribute.TryGetValue(FoodAttributeTypeEnum.NaturalMatterValue, out naturalMatterValue)
                && FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatter, out dryMatter))
            {
                double quantity = 0d;
                if (dryMatter.Quantity > 0 && naturalMatterValue.Quantity.HasValue)
                {
                    quantity = (naturalMatterValue.Quantity.Value / dryMatter.Quantity.Value) * 100d;
                }
                UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterValue, quantity);
            }
        }

        /// <summary>
        /// Net energy for gain (ELg, Mcal/kg) from metabolizable energy (EM, Mcal/kg):
        /// ELg = 1.42 EM - 0.174 EM² + 0.0122 EM³ - 1.65. Null when there is no energy; a food too
        /// poor to give gain energy gives 0.
        /// </summary>
        public double? CalculateEnergy(double? value)
        {
            if (!value.HasValue || value.Value <= 0)
            {
                return null;
            }

            double em = value.Value;
            double elg = (1.42 * em) - (0.174 * em * em) + (0.0122 * em * em * em) - 1.65;
            return elg > 0 ? elg : 0;
        }

        /// <summary>
        /// NDT (%) from metabolizable energy (EM, Mcal/kg), inverting EM = NDT / 100 × 4.409 × 0.82
        /// as the nutrient auto-calculation does. Example: EM 2.892 gives 80.
        /// </summary>
        public double CalculateNDT(double value)
        {
            return value / (4.409 * 0.82) * 100;
        }

        /// <summary>
        /// For a diet, the food's energy amount also adds its ELg share to the ELg total.
        /// </summary>
        public void CalculateEnergy(FormulationnEnum formulationnEnum, NutrientTypeEnum nutrientTypeEnum, double totalMatterConvert, double totalFoodAttribute, IDictionary<string, Nutrient> nutrientDic)
        {
            if (formulationnEnum != FormulationnEnum.Diet || nutrientTypeEnum != NutrientTypeEnum.Energy)
            {
                return;
            }

            double energy = CalculateEnergy(totalMatterConvert) ?? 0;
            AddResult(nutrientDic, EnergyGainColumnName, NutrientTypeEnum.Energy, UnitEnum.MegacaloriePerKilogram, energy * totalFoodAttribute);
        }

        /// <summary>
        /// For a ration or supplement, the food's energy amount also adds its NDT share to the NDT
        /// total.
        /// </summary>
        public void CalculateNDT(FormulationnEnum formulationnEnum, NutrientTypeEnum nutrientTypeEnum, double totalMatterConvert, double totalFoodAttribute, IDictionary<string, Nutrient> nutrientDic)
        {
            if ((formulationnEnum != FormulationnEnum.Ration && formulationnEnum != FormulationnEnum.Supplement) || nutrientTypeEnum != NutrientTypeEnum.Energy)
            {
                return;
            }

            AddResult(nutrientDic, NDTColumnName, NutrientTypeEnum.NDT, UnitEnum.Percentage, CalculateNDT(totalMatterConvert) * totalFoodAttribute);
        }

        /// <summary>
        /// The entry has no Id: it is a derived total, not a library nutrient.
        /// </summary>
        private static void AddResult(IDictionary<string, Nutrient> nutrientDic, string columnName, NutrientTypeEnum nutrientTypeEnum, UnitEnum unit, double value)
        {
            Nutrient total = null;
            if (!nutrientDic.TryGetValue(columnName, out total))
            {
                total = new Nutrient()
                {
                    Name = columnName,
                    ColumnName = columnName,
                    NutrientTypeEnum = nutrientTypeEnum,
                    Unit = unit
                };
                nutrientDic[columnName] = total;
            }
            total.Result += value;
        }

        /// <summary>
        /// Error when the food's share lies outside its limits: for a diet the dry matter share
        /// against DryMatterMin and DryMatterMax, otherwise the natural matter share against
        /// NaturalMatterMin and NaturalMatterMax. A missing share or limit is not checked.
        /// </summary>
        public InputStatusEnum GetInputStatusEnum(FormulationnEnum formulationnEnum)
        {
            FoodAttributeTypeEnum share, min, max;
            switch (formulationnEnum)
            {
                case FormulationnEnum.Diet:
                    share = FoodAttributeTypeEnum.DryMatterFormulationn;
                    min = FoodAttributeTypeEnum.DryMatterMin;
                    max = FoodAttributeTypeEnum.DryMatterMax;
                    break;
                case FormulationnEnum.Ration:
                    share = FoodAttributeTypeEnum.RationPercent;
                    min = FoodAttributeTypeEnum.NaturalMatterMin;
                    max = FoodAttributeTypeEnum.NaturalMatterMax;
                    break;
                case FormulationnEnum.Supplement:
                    share = FoodAttributeTypeEnum.SupplementPercent;
                    min = FoodAttributeTypeEnum.NaturalMatterMin;
                    max = FoodAttributeTypeEnum.NaturalMatterMax;
                    break;
                default:
                    return InputStatusEnum.NoError;
            }

            double? quantity = GetQuantity(share);
            if (!quantity.HasValue)
            {
                return InputStatusEnum.NoError;
            }

            // Limits are compared at the 3 decimals the share total is checked with.
            double value = System.Math.Round(quantity.Value, 3);
            double? minValue = GetQuantity(min);
            double? maxValue = GetQuantity(max);
            if ((minValue.HasValue && value < System.Math.Round(minValue.Value, 3)) || (maxValue.HasValue && value > System.Math.Round(maxValue.Value, 3)))
            {
                return InputStatusEnum.Error;
            }

            return InputStatusEnum.NoError;
        }

        private double? GetQuantity(FoodAttributeTypeEnum foodAttributeTypeEnum)
        {
            FoodAttribute foodAttribute = null;
            if (FoodAttribute != null && FoodAttribute.TryGetValue(foodAttributeTypeEnum, out foodAttribute))
            {
                return foodAttribute.Quantity;
            }
            return null;
        }
    }
}
