using System.Collections.Generic;

namespace Resources.Cultures
{
  public static class Culture
  {
    //Culturas suportadas com o Id da tabela Language
    public static Dictionary<string, int> LanguagesDictionary()
    {
      return new Dictionary<string, int>
      {
        { "pt-BR", 1 },
        { "es-ES", 2 }
      };
    }
  }
}
