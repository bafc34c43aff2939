/*
 * Declares generic Excel writing from a dictionary of string-keyed lists of T, and reading one
 * named worksheet into a list of T.
 */
namespace TELRAVIK.Domain.Services
{
    using System.Collections.Generic;

    public interface IExcelService
    {
        void GenerateFile<T>(string filePathName, Dictionary<string, List<T>> worksheetsDic);

        List<T> GetDataFromExcel<T>(string filePathName, string worksheetName);
    }
}
