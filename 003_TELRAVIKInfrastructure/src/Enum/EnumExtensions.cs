using System;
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

      return !string.IsNullOrWhiteSpace(description) ? description : $"[[{e}]]";
    }
  }
}
