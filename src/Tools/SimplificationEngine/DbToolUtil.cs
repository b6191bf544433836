/*
 * Reads a material's Manning value from the ms_Material table and deletes rows by MUID, building
 * each SQL condition from a string value whose single quotes are doubled first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LANNOLOR.Amelia.DataModule.Interface.Services;

namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
    class DbToolUtil
    {
        public static double GetManningByMaterial(IDataTableContainer dataTables, string material)
        {
            // NaN stays the result when no row matches or the first value is null.
            double result = double.NaN;

            string queryStr = string.Format(CultureInfo.InvariantCulture, "MUID = '{0}'", EscapeSqlLiteral(material));

            List<double?> data = dataTables.DataSource.GetDoublesWhereAndOrdered("ms_Material", "Manning", queryStr, null, true, false, null);

            if (data.Count > 0)
            {
                // Only the first returned value is used, even when several rows match.
                double? d = data[0];
                if (d.HasValue)
                {
                    result = data[0].Value;
                }
            }

            return result;
        }

        public static int Delete(IDataTableContainer dataTables, string table, string muid)
        {
            // The table name goes into the SQL text as is, so callers must pass a real table name.
            string sql = string.Format("Delete from {0} where MUID = '{1}'", table, EscapeSqlLiteral(muid));
            return dataTables.DataSource.ExecuteSqlNonQuery(sql, null);
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubling quotes keeps the value inside the literal, e.g. it's becomes it''s; null is
            // returned as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
