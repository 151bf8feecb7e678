// Stand-in for the maker's xEngine.Framework library (data part): value conversions of objects and DataRow cells,
// xParamDictionary, kvPersistent, eBsAdditions. (ServiceInstaller, also of this namespace, is in ServiceInstaller.cs.)
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace xEngine.Framework
{
    public static class ObjectExtensions
    {
        /// <summary>The value as an int: numbers, bools, enums and numeric text convert; null, DBNull and other text give 0.</summary>
        public static int OtoInt(this object o) => ToNullableInt(o) ?? 0;

        /// <summary>The value as text; "" for null and DBNull.</summary>
        public static string OtoString(this object o) => o == null || o is DBNull ? string.Empty : o.ToString();

        internal static int? ToNullableInt(object o)
        {
            switch (o)
            {
                case null:
                case DBNull _:
                    return null;
                case string s:
                    if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
                    if (decimal.TryParse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d)) return (int)d;
                    return null;
                case Enum e:
                    return Convert.ToInt32(e, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToInt32(o, CultureInfo.InvariantCulture);
            }
        }
    }

    public static class DataRowExtensions
    {
        private static object Cell(DataRow dr, string col, bool required)
        {
            if (dr.Table.Columns.Contains(col)) return dr[col];
            if (required) throw new ArgumentException($"The result has no column '{col}'", nameof(col));
            return null;
        }

        /// <summary>The cell as an int; null when NULL (or text that is no number).</summary>
        /// <param name="required">true: a missing column throws ArgumentException; false: a missing column gives null.</param>
        public static int? ToInt(this DataRow dr, string col, bool required = false) =>
            ObjectExtensions.ToNullableInt(Cell(dr, col, required));

        /// <summary>The cell as text; null when NULL or the column is missing.</summary>
        public static string ToDbString(this DataRow dr, string col)
        {
            var v = Cell(dr, col, false);
            return v == null || v is DBNull ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>The cell as a decimal; null when NULL or the column is missing.</summary>
        public static decimal? ToDecimal(this DataRow dr, string col)
        {
            var v = Cell(dr, col, false);
            return v == null || v is DBNull ? (decimal?)null : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Named settings (name → value).</summary>
    public class xParamDictionary : Dictionary<string, string> { }

    /// <summary>The persistent (cached) models, keys of BuildPersistent.s_ModelDict.</summary>
    public enum kvPersistent
    {
        eFacility,
        eDevice,
        eUser,
        eLocation,
        ePhysician,
        eClient,
        ePortalClient,
        eReferenceLab,
    }

    /// <summary>The extra item of a combo box (its value stands for "nothing chosen"); negative, so never an id.</summary>
    public enum eBsAdditions
    {
        QuestionMarked = -2,
        eSelect = -3,
        blank = -4,
    }
}
