using System;
using System.ComponentModel;
using System.Text;
using Resources.Languages;

namespace TELRAVIK.Infrastructure.Enum
{
  public static class EnumExtensions
  {
    public static string GetDisplayName(this System.Enum e)
    {
      //Descrição do pacote é salva no Resource StringsWords think PackageType_NutritionalBalance...
      var description = StringsWords.ResourceManager.GetString($"{e.GetType().Name}_{e}");

      // The resource key is "<EnumType>_<Member>". A missing or blank entry falls back to the
      // member name in double brackets, e.g. "[[NutritionalBalance]]".
      return !string.IsNullOrWhiteSpace(description) ? description : $"[[{e}]]";
    }

    /// <summary>
    /// The text of the member's [Description] attribute, or the member name when it has none.
    /// </summary>
    public static string GetDescription(this System.Enum e)
    {
      // Combined flag values and undefined numbers match no single member, so they fall back to
      // ToString.
      var member = e.GetType().GetMember(e.ToString());
      if (member.Length > 0)
      {
        var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(member[0], typeof(DescriptionAttribute), false);
        if (attribute != null)
        {
          return attribute.Description;
        }
      }

      return e.ToString();
    }
  }
}
