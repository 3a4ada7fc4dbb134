/*
 * Holds the page layout options for printing: fit to page or a fixed scale, up to three title
 * lines each with its own font and colour, a legend switch, an alignment index and an optional
 * border. Copy duplicates these settings between instances and clones each Font, so two instances
 * never share one. Save stores everything in one SettingsPrintData element, passing fonts to the
 * XML helper and writing colours as ARGB integers; Load reads the same names back.
 */
using System.Xml;
using System.Drawing;

using TorraVia.Utils;

namespace TorraVia.DataStructures.Settings
{
    public class SettingsPrintData
    {
        /// <summary>
        /// These defaults hold until Copy or Load replaces them. A new instance prints fit to page,
        /// with a title and a legend and without a border.
        /// </summary>
        public bool DrawingFitToPage = true;
        public double DrawingPrintScale = 100;
        public bool DrawingPrintAddTitle = true;
        public string DrawingPrintTitle1 = "";
        public string DrawingPrintTitle2 = "";
        public string DrawingPrintTitle3 = "";
        public bool DrawingPrintAddLegend = true;
        /// <summary>
        /// Each instance creates its own three Font objects. Copy replaces them with clones, and
        /// Load with the objects XML.LoadFont returns.
        /// </summary>
        public Font DrawingPrintFont1 = new Font("Arial", 12f);
        public Font DrawingPrintFont2 = new Font("Arial", 10f);
        public Font DrawingPrintFont3 = new Font("Arial", 8f);
        /// <summary>
        /// Color is a struct, so a plain assignment copies the value.
        /// </summary>
        public Color DrawingPrintColor1 = Color.Black;
        public Color DrawingPrintColor2 = Color.Black;
        public Color DrawingPrintColor3 = Color.Black;
        /// <summary>
        /// Only an index with a default of 0; this class checks no range for it.
        /// </summary>
        public int DrawingPrintAlignmentIndex;
        public bool DrawingPrintAddBorder = false;
        public Color DrawingPrintBorderColor = Color.Black;
        public float DrawingPrintBorderLineWidth = 1.0f;

        /// <summary>
        /// Fonts are cloned and colours and numbers assigned, so disposing the target's fonts
        /// afterwards leaves the source's fonts usable.
        /// </summary>
        public static void Copy(SettingsPrintData fromSettingsPrintData, SettingsPrintData toSettingsPrintData)
        {
            toSettingsPrintData.DrawingFitToPage = fromSettingsPrintData.DrawingFitToPage;
            toSettingsPrintData.DrawingPrintScale = fromSettingsPrintData.DrawingPrintScale;
            toSettingsPrintData.DrawingPrintAddTitle = fromSettingsPrintData.DrawingPrintAddTitle;
            toSettingsPrintData.DrawingPrintTitle1 = fromSettingsPrintData.DrawingPrintTitle1;
            toSettingsPrintData.DrawingPrintTitle2 = fromSettingsPrintData.DrawingPrintTitle2;
            toSettingsPrintData.DrawingPrintTitle3 = fromSettingsPrintData.DrawingPrintTitle3;
            toSettingsPrintData.DrawingPrintAddLegend = fromSettingsPrintData.DrawingPrintAddLegend;
            toSettingsPrintData.DrawingPrintFont1 = (Font)fromSettingsPrintData.DrawingPrintFont1.Clone();
            toSettingsPrintData.DrawingPrintFont2 = (Font)fromSettingsPrintData.DrawingPrintFont2.Clone();
            toSettingsPrintData.DrawingPrintFont3 = (Font)fromSettingsPrintData.DrawingPrintFont3.Clone();
            toSettingsPrintData.DrawingPrintColor1 = fromSettingsPrintData.DrawingPrintColor1;
            toSettingsPrintData.DrawingPrintColor2 = fromSettingsPrintData.DrawingPrintColor2;
            toSettingsPrintData.DrawingPrintColor3 = fromSettingsPrintData.DrawingPrintColor3;

            toSettingsPrintData.DrawingPrintAlignmentIndex = fromSettingsPrintData.DrawingPrintAlignmentIndex;

            toSettingsPrintData.DrawingPrintAddBorder = fromSettingsPrintData.DrawingPrintAddBorder;
            toSettingsPrintData.DrawingPrintBorderColor = fromSettingsPrintData.DrawingPrintBorderColor;
            toSettingsPrintData.DrawingPrintBorderLineWidth = fromSettingsPrintData.DrawingPrintBorderLineWidth;
        }
        #region --- Save/Load Settings ---
        /// <summary>
        /// Bool and number values go through ToString under the current culture and must be parsed
        /// under the same culture. Each colour is written as its ToArgb integer, so alpha is kept.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("SettingsPrintData");

            writer.WriteAttributeString("DrawingFitToPage", DrawingFitToPage.ToString());
            writer.WriteAttributeString("DrawingPrintScale", DrawingPrintScale.ToString());
            writer.WriteAttributeString("DrawingPrintAddTitle", DrawingPrintAddTitle.ToString());
            // Titles must be non-null here because ToString is called on them; Load's ?? keeps
            // them non-null.
            writer.WriteAttributeString("DrawingPrintTitle1", DrawingPrintTitle1.ToString());
            writer.WriteAttributeString("DrawingPrintTitle2", DrawingPrintTitle2.ToString());
            writer.WriteAttributeString("DrawingPrintTitle3", DrawingPrintTitle3.ToString());
            writer.WriteAttributeString("DrawingPrintAddLegend", DrawingPrintAddLegend.ToString());

            // Each font is saved under its field name, which Load passes back to XML.LoadFont.
            XML.SaveXML("DrawingPrintFont1", DrawingPrintFont1, writer);
            XML.SaveXML("DrawingPrintFont2", DrawingPrintFont2, writer);
            XML.SaveXML("DrawingPrintFont3", DrawingPrintFont3, writer);
            writer.WriteAttributeString("DrawingPrintColor1", DrawingPrintColor1.ToArgb().ToString());
            writer.WriteAttributeString("DrawingPrintColor2", DrawingPrintColor2.ToArgb().ToString());
            writer.WriteAttributeString("DrawingPrintColor3", DrawingPrintColor3.ToArgb().ToString());

            writer.WriteAttributeString("DrawingPrintAlignmentIndex", DrawingPrintAlignmentIndex.ToString());

            writer.WriteAttributeString("DrawingPrintAddBorder", DrawingPrintAddBorder.ToString());
            writer.WriteAttributeString("DrawingPrintBorderColor", DrawingPrintBorderColor.ToArgb().ToString());
            writer.WriteAttributeString("DrawingPrintBorderLineWidth", DrawingPrintBorderLineWidth.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Parsing stops at the first missing or bad attribute. Fields read before it keep their
        /// new values, and later ones keep their previous values. A missing title attribute sets
        /// that title to "".
        /// </summary>
        public void Load(XmlReader reader)
        {
            try
            {
                DrawingFitToPage = bool.Parse(reader["DrawingFitToPage"]);
                DrawingPrintScale = double.Parse(reader["DrawingPrintScale"]);
                DrawingPrintAddTitle = bool.Parse(reader["DrawingPrintAddTitle"]);
                DrawingPrintTitle1 = reader["DrawingPrintTitle1"] ?? "";
                DrawingPrintTitle2 = reader["DrawingPrintTitle2"] ?? "";
                DrawingPrintTitle3 = reader["DrawingPrintTitle3"] ?? "";
                DrawingPrintAddLegend = bool.Parse(reader["DrawingPrintAddLegend"]);

                DrawingPrintFont1 = XML.LoadFont("DrawingPrintFont1", reader);
                DrawingPrintFont2 = XML.LoadFont("DrawingPrintFont2", reader);
                DrawingPrintFont3 = XML.LoadFont("DrawingPrintFont3", reader);
                // FromArgb(int) rebuilds each colour from the integer ToArgb wrote, alpha
                // included; for example, opaque black round-trips as -16777216.
                DrawingPrintColor1 = Color.FromArgb(int.Parse(reader["DrawingPrintColor1"]));
                DrawingPrintColor2 = Color.FromArgb(int.Parse(reader["DrawingPrintColor2"]));
                DrawingPrintColor3 = Color.FromArgb(int.Parse(reader["DrawingPrintColor3"]));

                // Any int is accepted here; the index is not checked against the available
                // alignments.
                DrawingPrintAlignmentIndex = int.Parse(reader["DrawingPrintAlignmentIndex"]);

                DrawingPrintAddBorder = bool.Parse(reader["DrawingPrintAddBorder"]);
                DrawingPrintBorderColor = Color.FromArgb(int.Parse(reader["DrawingPrintBorderColor"]));
                // This is the last field. Only when it parses has the whole element been applied.
                DrawingPrintBorderLineWidth = float.Parse(reader["DrawingPrintBorderLineWidth"]);
            }
            catch
            {
            }
        }
        #endregion
    }
}
