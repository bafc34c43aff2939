using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Content of a formulation export file (.nif): the exported formulations of any kind,
    /// serialized with their concrete types.
    /// </summary>
    public class FormulationnImportDTO
    {
        public FormulationnImportDTO()
        {
            Formulationn = new List<Formulationn>();
        }

        public ICollection<Formulationn> Formulationn { get; set; }

        /// <summary>
        /// Number of formulations in the file.
        /// </summary>
        public int Count()
        {
            return Formulationn == null ? 0 : Formulationn.Count;
        }

        /// <summary>
        /// Groups the formulations by kind, then by name in file order. A name repeated within a
        /// kind is renamed "name (1)", "name (2)", ... so that no formulation is lost, and the key
        /// is always the formulation's name.
        /// </summary>
        public IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> GetFormulationn()
        {
            IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> dic = new Dictionary<FormulationnEnum, IDictionary<string, Formulationn>>();
            if (Formulationn != null)
            {
                foreach (Formulationn formulationn in Formulationn)
                {
                    FormulationnEnum formulationnEnum = formulationn.GetFormulationnTypeEnum();
                    if (!dic.ContainsKey(formulationnEnum))
                    {
                        dic.Add(formulationnEnum, new Dictionary<string, Formulationn>());
                    }

                    string name = formulationn.Name;
                    int x = 1;
                    while (dic[formulationnEnum].ContainsKey(name))
                    {
                        name = $"{formulationn.Name} ({x})";
                        x++;
                    }
                    formulationn.Name = name;
                    dic[formulationnEnum].Add(name, formulationn);
                }
            }
            return dic;
        }
    }
}
