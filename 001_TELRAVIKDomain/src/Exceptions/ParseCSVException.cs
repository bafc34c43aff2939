/*
 * Exception carrying a map from int keys to ErrorReportDTO entries; BaseModel here is the class's
 * own type parameter, not a model type. Only the parameterless constructor creates the Error map,
 * and the other two constructors leave it null.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Exceptions
{
    public class ParseCSVException<BaseModel> : Exception
    {
        public IDictionary<int, ErrorReportDTO<BaseModel>> Error { get; set; }

        public ParseCSVException() : base()
        {
            this.Error = new Dictionary<int, ErrorReportDTO<BaseModel>>();
        }

        public ParseCSVException(string message) : base(message)
        {
        }

        public ParseCSVException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
