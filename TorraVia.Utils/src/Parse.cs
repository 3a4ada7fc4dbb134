/*
 * Reads the display text of a DevExpress TreeList cell, chosen by column index or column name, and
 * converts it to an int or long, falling back to a default. Each grid overload only extracts the
 * text and passes it to the matching string overload, which does the conversion.
 */
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace TorraVia.Utils
{
    public class Parse
    {
        public static int ParseStringToInt(int columnIndex, TreeListNode node, TreeList grid, int defaultValue = 0)
        {
            return ParseStringToInt(node.GetDisplayText(grid.Columns[columnIndex]), defaultValue);
        }

        public static int ParseStringToInt(string columnName, TreeListNode node, TreeList grid, int defaultValue = 0)
        {
            return ParseStringToInt(node.GetDisplayText(grid.Columns[columnName]), defaultValue);
        }

        /// <summary>
        /// Null, empty or whitespace-only text, and text that int.TryParse rejects under the
        /// current culture (for example out of range or with thousands separators), all give
        /// defaultValue.
        /// </summary>
        public static int ParseStringToInt(string s, int defaultValue = 0)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return defaultValue;
            }

            try
            {
                int res;
                if (int.TryParse(s, out res))
                {
                    return res;
                }
            }
            catch { }

            return defaultValue;
        }

        /// <summary>
        /// defaultValue here is an int and is widened to long for the string overload.
        /// </summary>
        public static long ParseStringToLong(int columnIndex, TreeListNode node, TreeList grid, int defaultValue = 0)
        {
            return ParseStringToLong(node.GetDisplayText(grid.Columns[columnIndex]), defaultValue);
        }

        public static long ParseStringToLong(string columnName, TreeListNode node, TreeList grid, int defaultValue = 0)
        {
            return ParseStringToLong(node.GetDisplayText(grid.Columns[columnName]), defaultValue);
        }

        /// <summary>
        /// Same rules as the int version but with long.TryParse, so values beyond the int range
        /// parse here.
        /// </summary>
        public static long ParseStringToLong(string s, long defaultValue = 0)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return defaultValue;
            }

            try
            {
                long res;
                if (long.TryParse(s, out res))
                {
                    return res;
                }
            }
            catch { }

            return defaultValue;
        }
    }
}
