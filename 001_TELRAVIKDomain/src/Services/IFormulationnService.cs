/*
 * Declares export by id array into a FormulationnImportDTO and file import through path
 * validation, ParserFile and ValidateImport against a default Farm. It also covers creation for a
 * User.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System;
    using System.Collections.Generic;

    public interface IFormulationnService
    {
        FormulationnImportDTO Export(int[] id);

        IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> GetAllLevelByCutomerId(int id);

        void ValidatePathImport(String filename, String extension);

        FormulationnImportDTO ParserFile(string fileName);

        void ValidateImport(Formulationn formulationn, Farm farmDefault);

        void Create(Formulationn formulationn, User user);
    }
}
