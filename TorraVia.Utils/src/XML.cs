/*
 * Stores fonts, vectors, arrays and dictionaries as flat XML attributes whose names join a
 * caller-chosen prefix with a suffix such as ".X", ".Length" or ".3", and reads them back from an
 * XmlReader positioned on the same element. An array is saved as a ".Length" attribute plus one
 * attribute per index, and each loader reads the length before fetching the indexed keys. Save and
 * load must therefore use the same prefix. Numbers are written with ToString() and read with
 * Parse, so both sides use the current culture's number format.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace TorraVia.Utils
{
    public class XML
    {
        /// <summary>
        /// Writes five attributes, for example "Title.Name", "Title.Size", "Title.Bold",
        /// "Title.Italic" and "Title.Underline". LoadFont reads the same suffixes and rebuilds the
        /// FontStyle from the three flags.
        /// </summary>
        public static void SaveXML(string AttributeName, Font aFont, XmlTextWriter writer)
        {
            writer.WriteAttributeString(AttributeName + ".Name", aFont.Name);
            writer.WriteAttributeString(AttributeName + ".Size", aFont.Size.ToString());
            writer.WriteAttributeString(AttributeName + ".Bold", aFont.Bold.ToString());
            writer.WriteAttributeString(AttributeName + ".Italic", aFont.Italic.ToString());
            writer.WriteAttributeString(AttributeName + ".Underline", aFont.Underline.ToString());
        }

        public static void SaveXML(string AttributeName, SharpDX.Vector3 v, XmlTextWriter writer)
        {
            writer.WriteAttributeString(AttributeName + ".X", v.X.ToString());
            writer.WriteAttributeString(AttributeName + ".Y", v.Y.ToString());
            writer.WriteAttributeString(AttributeName + ".Z", v.Z.ToString());
        }

        /// <summary>
        /// A null array writes nothing, not even a Length. The loader then finds no Length and
        /// returns null. Two vectors under the prefix "Path" give Path.Length="2", then Path.0.X,
        /// Path.0.Y, Path.0.Z, Path.1.X and so on.
        /// </summary>
        public static void SaveXML(string AttributeName, SharpDX.Vector3[] vArray, XmlTextWriter writer)
        {
            if (vArray == null) return;
            int Length = 0;
            if (vArray != null)
            {
                Length = vArray.Length;
            }
            writer.WriteAttributeString(AttributeName + ".Length", Length.ToString());
            for (int i = 0; i <= Length - 1; i++)
            {
                writer.WriteAttributeString(AttributeName + "." + i.ToString() + ".X", vArray[i].X.ToString());
                writer.WriteAttributeString(AttributeName + "." + i.ToString() + ".Y", vArray[i].Y.ToString());
                writer.WriteAttributeString(AttributeName + "." + i.ToString() + ".Z", vArray[i].Z.ToString());
            }
        }

        /// <summary>
        /// Same layout as the vector array, with one attribute per element, for example
        /// Ids.Length="2", Ids.0, Ids.1.
        /// </summary>
        public static void SaveXML(string AttributeName, long[] vals, XmlTextWriter writer)
        {
            if (vals == null) return;
            int Length = 0;
            if (vals != null)
            {
                Length = vals.Length;
            }
            writer.WriteAttributeString(AttributeName + ".Length", Length.ToString());
            for (int i = 0; i <= Length - 1; i++)
            {
                writer.WriteAttributeString(AttributeName + "." + i.ToString(), vals[i].ToString());
            }
        }

        /// <summary>
        /// Elements are written as the raw string values, with no conversion.
        /// </summary>
        public static void SaveXML(string AttributeName, string[] vals, XmlTextWriter writer)
        {
            if (vals == null) return;
            int Length = 0;
            if (vals != null)
            {
                Length = vals.Length;
            }
            writer.WriteAttributeString(AttributeName + ".Length", Length.ToString());
            for (int i = 0; i <= Length - 1; i++)
            {
                writer.WriteAttributeString(AttributeName + "." + i.ToString(), vals[i]);
            }
        }

        /// <summary>
        /// Unlike the other array savers, a null array here is written as Length "0".
        /// LoadXMLBoolArray turns that 0 into null, so both null and empty arrays load back as
        /// null.
        /// </summary>
        public static void SaveXML(string AttributeName, bool[] vals, XmlTextWriter writer)
        {
            int Length = 0;
            if (vals != null)
            {
                Length = vals.Length;
            }
            writer.WriteAttributeString(AttributeName + ".Length", Length.ToString());
            for (int i = 0; i <= Length - 1; i++)
            {
                writer.WriteAttributeString(AttributeName + "." + i.ToString(), vals[i].ToString());
            }
        }

        /// <summary>
        /// Opens a child element, so any attributes of the enclosing element must be written before
        /// this call. XmlWriter rejects attributes after child content. Keys and values are stored
        /// through ToString().
        /// </summary>
        public static void SaveDictonary<T, R>(string DictonaryName, Dictionary<T, R> dictonary, XmlTextWriter writer)
        {
            writer.WriteStartElement(DictonaryName);
            foreach (T key in dictonary.Keys)
            {
                writer.WriteStartElement("Entry");
                writer.WriteAttributeString("Key", key.ToString());
                writer.WriteAttributeString("Value", dictonary[key].ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Empties the target before filling it. The reader should sit on the element written by
        /// SaveDictonary. Key and Value text is converted with Convert.ChangeType, so T and R must
        /// be convertible types such as int, double or string. A repeated Key makes Add throw.
        /// </summary>
        public static void LoadDictonary<T, R>(Dictionary<T, R> rval, System.Xml.XmlReader reader)
        {
            rval.Clear();
            // The subtree reader stops at the end of the current element, so Entry elements
            // outside it are not picked up.
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Entry")
                {
                    rval.Add((T)Convert.ChangeType(reader["Key"], typeof(T)), (R)Convert.ChangeType(reader["Value"], typeof(R)));
                }
            }
        }

        /// <summary>
        /// Returns the default for a missing attribute, an empty value, boolean text or any text
        /// double.Parse rejects. For example "2.5" gives 2.5 and "abc" gives DefaultValue.
        /// </summary>
        public static double LoadDouble(String AttributeName, double DefaultValue, System.Xml.XmlReader reader)
        {
            string val = reader[AttributeName];
            if(val == null)
            {
                return DefaultValue;
            }
            if(val == "")
            {
                return DefaultValue;
            }
            // Boolean attributes are written as "True" or "False" by bool.ToString(). This check
            // returns the default for them without going through the failed parse.
            if(val == "True" || val == "False")
            {
                return DefaultValue;
            }
            double rval = 0.0;
            if(val == "0")
            {
                return 0.0;
            }
            try
            {
                rval = double.Parse(val);
            }
            catch
            {
                return DefaultValue;
            }
            return rval;
        }

        /// <summary>
        /// Accepts only these four exact spellings. Text such as "TRUE", "1" or "yes" falls through
        /// to DefaultValue.
        /// </summary>
        public static bool LoadBool(String AttributeName, bool DefaultValue, System.Xml.XmlReader reader)
        {
            string val = reader[AttributeName];
            if (val == null)
            {
                return DefaultValue;
            }
            if (val == "true" || val == "True")
            {
                return true;
            }
            if (val == "false" || val == "False")
            {
                return false;
            }
            return DefaultValue;
        }

        /// <summary>
        /// No default here: a missing component passes null to float.Parse, which throws, so the
        /// caller must handle the exception.
        /// </summary>
        public static SharpDX.Vector3 LoadXMLVector(String AttributeName, System.Xml.XmlReader reader)
        {
            SharpDX.Vector3 rval = new SharpDX.Vector3();
            rval.X = float.Parse(reader[AttributeName + ".X"]);
            rval.Y = float.Parse(reader[AttributeName + ".Y"]);
            rval.Z = float.Parse(reader[AttributeName + ".Z"]);
            return rval;
        }

        /// <summary>
        /// Only the Length read is guarded. A missing, empty or unparsable Length counts as 0, but
        /// a missing or bad element attribute makes long.Parse throw.
        /// </summary>
        public static long[] LoadXMLLongArray(string AttributeName, System.Xml.XmlReader reader)
        {
            int Length = 0;
            string Test = reader[AttributeName + ".Length"];
            if(Test != null)
            {
                if(Test != "")
                {
                    try
                    {
                        Length = int.Parse(Test);
                    }
                    catch
                    {
                        Length = 0;
                    }
                }
            }
            // A Length of 0 gives null rather than an empty array, which matches what the savers
            // produce for null or empty input.
            if (Length == 0) return null;
            long[] rval = new Int64[Length];
            for (int i = 0; i <= Length - 1; i++)
            {
                rval[i] = long.Parse(reader[AttributeName + "." + i.ToString()]);
            }
            return rval;
        }

        /// <summary>
        /// A missing Length makes int.Parse throw on null, and the catch turns that into 0. The
        /// result is null, as in LoadXMLLongArray.
        /// </summary>
        public static SharpDX.Vector3[] LoadXMLVectorArray(string AttributeName, System.Xml.XmlReader reader)
        {
            int Length = 0;
            try
            {
                Length = int.Parse(reader[AttributeName + ".Length"]);
            }
            catch
            {
                Length = 0;
            }
            if (Length == 0) return null;
            SharpDX.Vector3[] rval = new SharpDX.Vector3[Length];
            for (int i = 0; i <= Length - 1; i++)
            {
                rval[i].X = float.Parse(reader[AttributeName + "." + i.ToString() + ".X"]);
                rval[i].Y = float.Parse(reader[AttributeName + "." + i.ToString() + ".Y"]);
                rval[i].Z = float.Parse(reader[AttributeName + "." + i.ToString() + ".Z"]);
            }
            return rval;
        }

        public static string[] LoadXMLStringArray(string AttributeName, System.Xml.XmlReader reader)
        {
            int Length = 0;
            try
            {
                Length = int.Parse(reader[AttributeName + ".Length"]);
            }
            catch
            {
                Length = 0;
            }
            if (Length == 0) return null;
            string[] rval = new string[Length];
            for (int i = 0; i <= Length - 1; i++)
            {
                // The indexer returns null for a missing attribute, so a gap in the indices gives
                // a null element instead of an exception.
                rval[i] = reader[AttributeName + "." + i.ToString()];
            }
            return rval;
        }

        public static bool[] LoadXMLBoolArray(string AttributeName, System.Xml.XmlReader reader)
        {
            int Length = 0;
            try
            {
                Length = int.Parse(reader[AttributeName + ".Length"]);
            }
            catch
            {
                Length = 0;
            }
            if (Length == 0) return null;
            bool[] rval = new bool[Length];
            for (int i = 0; i <= Length - 1; i++)
            {
                // bool.Parse ignores case, so the "True"/"False" text from the saver reads back. A
                // missing element attribute throws.
                rval[i] = bool.Parse(reader[AttributeName + "." + i.ToString()]);
            }
            return rval;
        }

        /// <summary>
        /// Any missing or unparsable attribute sends the whole read to the catch, which returns
        /// Arial 10 instead of partial values.
        /// </summary>
        public static Font LoadFont(String AttributeName, System.Xml.XmlReader reader)
        {
            try
            {
                string FontName = reader[AttributeName + ".Name"];
                float FontSize = float.Parse(reader[AttributeName + ".Size"]);
                bool Bold = bool.Parse(reader[AttributeName + ".Bold"]);
                bool Italic = bool.Parse(reader[AttributeName + ".Italic"]);
                bool Underline = bool.Parse(reader[AttributeName + ".Underline"]);
                FontStyle fs = FontStyle.Regular;
                if (Bold) fs |= FontStyle.Bold;
                if (Italic) fs |= FontStyle.Italic;
                if (Underline) fs |= FontStyle.Underline;
                return new Font(FontName, FontSize, fs);
            }
            catch
            {
                return new Font("Arial", 10);
            }
        }
    }
}
