/*
 * Writes lists of objects to an Excel workbook with ClosedXML and reads worksheet rows back into
 * objects, mapping columns to public properties by reflection. A property's column header is its
 * Description attribute text, or its name without one, so headers written by GenerateFile match
 * what GetDataFromExcel looks for. Writing puts headers in row 1 and one object per following row,
 * in the order GetProperties returns.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class ExcelService : IExcelService
    {
        /// <summary>
        /// Any existing file at the path is deleted first; each dictionary key becomes one
        /// worksheet holding that list.
        /// </summary>
        public void GenerateFile<T>(string filePathName, Dictionary<string, List<T>> worksheetsDic)
        {
            if (File.Exists(filePathName))
            {
                File.Delete(filePathName);
            }

            using (XLWorkbook workbook = new XLWorkbook())
            {
                foreach (var item in worksheetsDic)
                {
                    GenerateWorksheet(workbook, item.Key, item.Value);
                }
                workbook.SaveAs(filePathName);
            }
        }

        /// <summary>
        /// Row 1 is read as headers; each later used row yields a new T built with its
        /// parameterless constructor, and each property is filled from the column whose header text
        /// matches GetHeaderName. Header positions are numbered from 1 to match ClosedXML's cell
        /// indexing.
        /// </summary>
        public List<T> GetDataFromExcel<T>(string filePathName, string worksheetName)
        {
            List<T> result = new List<T>();
            Type type = typeof(T);

            using (IXLWorkbook workbook = new XLWorkbook(filePathName))
            {
                IXLWorksheet worksheet = workbook.Worksheet(worksheetName);
                PropertyInfo[] properties = type.GetProperties();
                var headers = worksheet.FirstRow().Cells().Select((v, i) => new { Value = v.Value, Index = i + 1 });

                foreach (var row in worksheet.RowsUsed().Skip(1))
                {
                    T newObj = (T)Activator.CreateInstance(type);

                    foreach (var property in properties)
                    {
                        var hearderName = GetHeaderName(property);
                        var columnIndex = headers.SingleOrDefault(c => c.Value.ToString() == hearderName).Index;

                        var cell = row.Cell(columnIndex);

                        SetValueType(cell, newObj, property);
                        
                    }
                    result.Add(newObj);
                }
            }
            return result;
        }

        /// <summary>
        /// Nullable double properties use ClosedXML's typed GetValue because Convert.ChangeType
        /// cannot target a Nullable type; every other property is converted from the raw cell value
        /// with Convert.ChangeType.
        /// </summary>
        private void SetValueType(IXLCell cell, object obj, PropertyInfo propertyInfo)
        {
            if (propertyInfo.PropertyType == typeof(double?))
            {
                propertyInfo.SetValue(obj, cell.GetValue<double?>());
            }
            else
            {
                propertyInfo.SetValue(obj, Convert.ChangeType(cell.Value, propertyInfo.PropertyType));
            }
        }

        private string GetHeaderName(PropertyInfo propertyInfo)
        {
            var result = propertyInfo.Name;

            var description = propertyInfo.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault()
                as DescriptionAttribute;
            if (description != null)
            {
                result = description.Description;
            }

            return result;
        }

        #region Generate

        private void GenerateHeader(IXLWorksheet worksheet, object obj)
        {
            var properties = obj.GetType().GetProperties();
            var index = 1;
            foreach (var property in properties)
            {
                worksheet.Cell(1, index).Value = GetHeaderName(property);
                index++;
            }
        }

        /// <summary>
        /// Data rows start at 2 because the header takes row 1; index moves past the header even
        /// for an empty list.
        /// </summary>
        private void GenerateWorksheet<T>(IXLWorkbook workbook, string worksheetName, List<T> objList)
        {
            IXLWorksheet worksheet = workbook.Worksheets.Add(worksheetName);
            int index = 1;

            // The header comes from the first item, so an empty list leaves an empty sheet.
            if (objList.Count > 0)
            {
                GenerateHeader(worksheet, objList.FirstOrDefault());
            }
            index++;

            foreach (var obj in objList)
            {
                AddColumn(worksheet, index, obj);
                index++;
            }
        }

        /// <summary>
        /// Writes one object's property values across the given row, from column 1, in the same
        /// property order as the header.
        /// </summary>
        private void AddColumn(IXLWorksheet worksheet, int row, object obj)
        {
            var properties = obj.GetType().GetProperties();
            var index = 1;
            foreach (var property in properties)
            {
                var value = property.GetValue(obj);
                worksheet.Cell(row, index).Value = value;
                index++;
            }
        }

        #endregion
    }
}
