using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Grid row of one food in a formulation, built by FoodDTOParser. A blend row holds its
    /// components in FoodBlend, and each component points back to it through BlendParent.
    /// </summary>
    public class FoodDTO : INotifyPropertyChanged
    {
        private const string TextColor = "#FF55565A";
        private const string TextColorNotSelected = "#FF878787";
        private const string TextColorHighlight = "#FFFFFFFF";
        private const string BackgroundColor = "#FFFFFFFF";
        private const string BackgroundColorBlendItem = "#FFF2F2F2";
        private const string BackgroundColorBlend = "#FF37B6D6";
        private const string BackgroundColorError = "#FFFF0000";

        public event PropertyChangedEventHandler PropertyChanged;

        public Food Food { get; set; }
        public ProfileEnum ProfileEnum { get; set; }
        public FormulationnEnum FormulationnEnum { get; set; }
        public IDictionary<FoodAttributeTypeEnum, FoodAttributeDTO> FoodAttribute { get; set; }

        /// <summary>
        /// Name of the food's solver variable ("f0", "f1", ...), set on each optimization.
        /// </summary>
        public string Variable { get; set; }

        /// <summary>
        /// False for blend components: they have no checkbox and follow their blend's selection.
        /// </summary>
        public bool ShowCheckbox { get; set; }
        public double Consumption { get; set; }

        /// <summary>
        /// Components of a blend row; null for any other food.
        /// </summary>
        public ICollection<FoodDTO> FoodBlend { get; set; }

        /// <summary>
        /// Blend row that holds this component; null outside a blend.
        /// </summary>
        public FoodDTO BlendParent { get; set; }

        /// <summary>
        /// Component with the largest blend share; the other components are kept in proportion
        /// to it.
        /// </summary>
        public FoodDTO MajorFoodBlend { get; set; }
        public bool IsMajorFoodBlend { get; set; }

        /// <summary>
        /// Food picked for the blend being built on the formulation page. Not the same as
        /// FoodIsBlend.
        /// </summary>
        public bool IsBlend { get; set; }

        /// <summary>
        /// The row itself is a blend.
        /// </summary>
        public bool FoodIsBlend => Food is Blend;

        /// <summary>
        /// Expanded state of a blend row (its components shown below it).
        /// </summary>
        public bool IsShow { get; set; }

        /// <summary>
        /// Set on a keystroke in the row, cleared once the masking converter has reformatted the
        /// text.
        /// </summary>
        public bool TextChanged { get; set; }

        public bool VisibilityReduceCost { get; set; }

        public string Foreground { get; private set; }
        public string Background { get; private set; }

        /// <summary>
        /// True for a component row shown inside a blend.
        /// </summary>
        public bool FoodBelongToBlend()
        {
            return BlendParent != null;
        }

        /// <summary>
        /// Key of food in a formulation table's row index: each top-level row counts one, then
        /// each of its blend items, shown or not; rows of expanded blend items are counted through
        /// their blend. 0 when food is not among the rows.
        /// </summary>
        public static int RowIndexKey(IEnumerable<FoodDTO> rows, FoodDTO food)
        {
            int position = 0;
            foreach (var row in rows)
            {
                if (row.FoodBelongToBlend())
                {
                    continue;
                }
                if (row == food)
                {
                    return position;
                }
                position++;
                if (row.FoodIsBlend)
                {
                    int childPosition = row.FoodBlend.ToList().IndexOf(food);
                    if (childPosition >= 0)
                    {
                        return position + childPosition;
                    }
                    position += row.FoodBlend.Count;
                }
            }
            return 0;
        }

        /// <summary>
        /// Recomputes the row colours from the food's current state, so it runs after its
        /// attributes are set: a food picked for the new blend is highlighted; a food out of the
        /// formula gets grey text; a selected food is red when its input status for this
        /// formulation is Error (its share outside its limits, which stops FormulationnIsOk).
        /// Blend components keep a grey background.
        /// </summary>
        public void UpdateColors()
        {
            string foreground = TextColor;
            string background = ShowCheckbox ? BackgroundColor : BackgroundColorBlendItem;

            if (IsBlend)
            {
                foreground = TextColorHighlight;
                background = BackgroundColorBlend;
            }
            else if (Food == null || !Food.IsSelected)
            {
                foreground = TextColorNotSelected;
            }
            else if (Food.GetInputStatusEnum(FormulationnEnum) == InputStatusEnum.Error)
            {
                foreground = TextColorHighlight;
                background = BackgroundColorError;
            }

            Foreground = foreground;
            Background = background;
            OnPropertyChanged(nameof(Foreground));
            OnPropertyChanged(nameof(Background));
        }

        /// <summary>
        /// Tells the grid that VisibilityReduceCost was changed.
        /// </summary>
        public void UpdateVisibilityReduceCost()
        {
            OnPropertyChanged(nameof(VisibilityReduceCost));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
