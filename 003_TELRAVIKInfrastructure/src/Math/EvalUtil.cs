/*
 * Evaluates an arithmetic expression string with the DataTable expression engine and returns the
 * result as a double, or 0 when evaluation or parsing fails.
 */
using System;
using System.Data;

namespace TELRAVIK.Infrastructure.Math
{
    public static class EvalUtil
    {
        public static double MathCompute(string expression)
        {
            try
            {
                // The expression becomes a computed string column that is evaluated once a row
                // exists; for example, "2*3+1" yields "7", and double.Parse then reads it in the
                // current culture.
                DataTable dataTable = new DataTable()
                {
                    Columns = {
                        {
                            "expression",
                            typeof (string),
                            expression
                        }
                    }
                };

                DataRow row = dataTable.NewRow();

                dataTable.Rows.Add(row);

                return double.Parse((string)row["expression"]);
            }
            catch
            {
                // A syntax error and an unparsable result both return 0, so a 0 result can't be
                // told apart from a genuine zero.
                return 0;
            }
        }
    }
}
