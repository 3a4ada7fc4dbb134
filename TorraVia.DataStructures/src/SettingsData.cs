/*
 * Holds every settings section of a project in one object and reads and writes them as one
 * SettingsData XML element. The constructor builds each section, hooks the north-azimuth event
 * from the coordinate section and then calls ClearAll, so it needs all sections to exist first.
 * Save writes three attributes and then one child element per section. Load first reads those
 * attributes, plus any values stored directly on the element, through LoadLegacy, and then hands
 * each known child element to its section's Load. Copy moves values between two existing instances
 * section by section.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using TorraVia.DataStructures.Settings;
using TorraVia.DataStructures.Subdiv;

namespace TorraVia.DataStructures
{
    /// <summary>
    /// Also stores the shared SubdivCollectionData.IDcounter, since Save writes it and LoadLegacy
    /// sets it.
    /// </summary>
    public class SettingsData
    {
        public Settings2DPlanData PlanSettings;
        public Settings2DSectionData SectionSettings;
        public SettingsAppraisalData AppraisalSettings;
        public SettingsCoordinatesData CoordinateSettings;
        public SettingsEnvironmentalData EnvironmentalSettings;
        public SettingsImportTorraViaData ImportTorraViaSettings;
        public SettingsPrintData PrintSettings;
        public SettingsSunSkyData SunSkySettings;
        public BlockShadingSettingsData BlockShading3DSettings;
        public BlockShadingSettingsData blockLabelSettings;
        public RouteShadingSettingsData RouteShading3DSettings;
        public RouteShadingSettingsData routeLabelSettings;
        public GridConfigurationData GridConfigurationCity;
        /// <summary>
        /// Saved and loaded as its integer value in the gridCityViewTypeIndex attribute, so
        /// reordering the enum members changes what older files mean.
        /// </summary>
        public ViewByType gridCityViewTypeIndex;
        public int gridEnvironmentDurationIndex;
        /// <summary>
        /// LegendEntry is a struct, so an entry read from these lists is a copy; after changing it,
        /// assign it back to the list.
        /// </summary>
        public List<LegendEntry> BlockLegend;
        public List<LegendEntry> RouteLegend;
        /// <summary>
        /// Copy of CoordinateSettings.NorthAzimuth, updated only when the coordinate section raises
        /// onNorthAzimuthChanged; until then it keeps 90.
        /// </summary>
        public float NorthAzimuth = 90.0f;

        public enum ViewByType
        {
            Group,
            Phase,
            Element,
            Folder
        }

        public struct LegendEntry
        {
            public string Name;
            public Color BackColor;
            public bool isHatched;
            public HatchStyle aHatchStyle;
            public bool isTextOnly;
            public bool isGraduated;
            public bool isBreakAtZero;
            public bool isInterpolateWithHue;
            public Color ColorMin;
            public Color ColorZero;
            public Color ColorMax;
            public double MinVal;
            public double MaxVal;
            public double ZeroVal;
        }

        /// <summary>
        /// Removes the handler added in the constructor. Any exception, such as CoordinateSettings
        /// having been set to null, is swallowed so the finalizer never throws.
        /// </summary>
        ~SettingsData()
        {
            try
            {
                CoordinateSettings.onNorthAzimuthChanged -= CoordinateSettings_onNorthAzimuthChanged;
            }
            catch
            {
                // pass
            }
        }

        /// <summary>
        /// Every section must exist before the event is hooked and ClearAll runs, because ClearAll
        /// writes into the appraisal, grid and label sections.
        /// </summary>
        public SettingsData()
        {
            PlanSettings = new Settings2DPlanData();
            SectionSettings = new Settings2DSectionData();
            AppraisalSettings = new SettingsAppraisalData();
            CoordinateSettings = new SettingsCoordinatesData();
            EnvironmentalSettings = new SettingsEnvironmentalData();
            ImportTorraViaSettings = new SettingsImportTorraViaData();
            PrintSettings = new SettingsPrintData();
            SunSkySettings = new SettingsSunSkyData();
            BlockShading3DSettings = new BlockShadingSettingsData();
            blockLabelSettings = new BlockShadingSettingsData();
            RouteShading3DSettings = new RouteShadingSettingsData();
            routeLabelSettings = new RouteShadingSettingsData();
            // The name "gridCity" must match the GridName check in Load, or the saved grid is
            // skipped when the file is read back.
            GridConfigurationCity = new GridConfigurationData("gridCity");
            BlockLegend = new List<LegendEntry>();
            RouteLegend = new List<LegendEntry>();
            CoordinateSettings.onNorthAzimuthChanged += CoordinateSettings_onNorthAzimuthChanged;
            ClearAll();
        }

        /// <summary>
        /// Resets only these four values and leaves every other section as it is.
        /// </summary>
        public void ClearAll()
        {
            AppraisalSettings.AppraisalTargetValue = 0.0;
            GridConfigurationCity.Clear();
            routeLabelSettings.RouteShadingType = RouteShadingSettingsData.RouteShadingTypes.None;
            blockLabelSettings.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.LandUseDefault;
        }

        /// <summary>
        /// Copies values into the sections toSettings already holds and does not replace them, so
        /// the north-azimuth handler on toSettings.CoordinateSettings stays attached. Both
        /// arguments must be non-null.
        /// </summary>
        public static void Copy(SettingsData fromSettings, SettingsData toSettings)
        {
            Settings2DPlanData.Copy(fromSettings.PlanSettings, toSettings.PlanSettings);
            Settings2DSectionData.Copy(fromSettings.SectionSettings, toSettings.SectionSettings);
            SettingsAppraisalData.Copy(fromSettings.AppraisalSettings, toSettings.AppraisalSettings);
            SettingsCoordinatesData.Copy(fromSettings.CoordinateSettings, toSettings.CoordinateSettings);
            SettingsEnvironmentalData.Copy(fromSettings.EnvironmentalSettings, toSettings.EnvironmentalSettings);
            SettingsImportTorraViaData.Copy(fromSettings.ImportTorraViaSettings, toSettings.ImportTorraViaSettings);
            SettingsPrintData.Copy(fromSettings.PrintSettings, toSettings.PrintSettings);
            SettingsSunSkyData.Copy(fromSettings.SunSkySettings, toSettings.SunSkySettings);
            RouteShadingSettingsData.Copy(fromSettings.RouteShading3DSettings, toSettings.RouteShading3DSettings);
            RouteShadingSettingsData.Copy(fromSettings.routeLabelSettings, toSettings.routeLabelSettings);
            BlockShadingSettingsData.Copy(fromSettings.BlockShading3DSettings, toSettings.BlockShading3DSettings);
            BlockShadingSettingsData.Copy(fromSettings.blockLabelSettings, toSettings.blockLabelSettings);
        }

        #region Save And Load
        /// <summary>
        /// All attributes have to be written before the first child section, because an XmlWriter
        /// cannot add attributes to an element once its content has started.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            // main element
            writer.WriteStartElement("SettingsData");

            // The counter is static, so this records a value shared by the whole process, not one
            // that belongs to this instance.
            writer.WriteAttributeString("SubdivIDcounter", SubdivCollectionData.IDcounter.ToString());
            writer.WriteAttributeString("gridCityViewTypeIndex", ((int)gridCityViewTypeIndex).ToString());
            writer.WriteAttributeString("gridEnvironmentDurationIndex", gridEnvironmentDurationIndex.ToString());

            GridConfigurationCity.Save(writer);
            PlanSettings.Save(writer);
            SectionSettings.Save(writer);
            AppraisalSettings.Save(writer);
            CoordinateSettings.Save(writer);
            EnvironmentalSettings.Save(writer);
            ImportTorraViaSettings.Save(writer);
            PrintSettings.Save(writer);
            SunSkySettings.Save(writer);

            // end element
            writer.WriteEndElement();
        }

        /// <summary>
        /// ReadSubtree consumes the whole SettingsData element from the caller's reader, leaving it
        /// on that element's end tag.
        /// </summary>
        public void Load(XmlReader reader)
        {

            // Older files keep these values as attributes on the SettingsData element itself, so
            // they are read from a copy of the element before the subtree is walked. Newer
            // files also go through here; each missing value falls back to a default instead of
            // stopping the load.
            var doc = new XmlDocument();
            doc.Load(reader.ReadSubtree());
            var legacyReader = new XmlNodeReader(doc.DocumentElement);
            // Moves onto the root element so that LoadLegacy's attribute lookups see the
            // SettingsData attributes.
            legacyReader.Read();
            LoadLegacy(legacyReader);

            // The copy holds only this element and its children, so a section's own Load cannot
            // read past the end of SettingsData.
            var subReader = new XmlNodeReader(doc.DocumentElement);

            // Sections are matched by element name, so their order in the file does not matter and
            // unknown elements are ignored. The first node read is SettingsData itself, which
            // matches no case.
            while (subReader.Read())
            {
                // only read elements
                if (subReader.NodeType != XmlNodeType.Element) continue;

                // read as appropriate
                switch (subReader.Name)
                {
                    case "Settings2DPlanData":
                        PlanSettings.Load(subReader);
                        break;

                    case "Settings2DSectionData":
                        SectionSettings.Load(subReader);
                        break;

                    case "SettingsAppraisalData":
                        AppraisalSettings.Load(subReader);
                        break;

                    case "SettingsCoordinatesData":
                        CoordinateSettings.Load(subReader);
                        break;

                    case "SettingsEnvironmentalData":
                        EnvironmentalSettings.Load(subReader);
                        break;

                    case "SettingsImportTorraViaData":
                        ImportTorraViaSettings.Load(subReader);
                        break;

                    case "SettingsPrintData":
                        PrintSettings.Load(subReader);
                        break;

                    case "SettingsSunSkyData":
                        // The sun-sky section is the only one whose Load takes a flag; it passes
                        // true here and false in LoadLegacy.
                        SunSkySettings.Load(subReader, true);
                        break;

                    case "GridConfigurationData":
                        // Grid elements whose GridName is anything other than "gridCity" are
                        // skipped.
                        if (subReader["GridName"] == "gridCity") GridConfigurationCity.Load(subReader);
                        break;

                    case "BackgroundImage":
                        SunSkySettings.LoadBackgroundImage(subReader);
                        break;
                }
            }
        }

        private void LoadLegacy(XmlReader reader)
        {
            // A missing attribute makes long.Parse throw, so files without it reset the shared
            // counter to this fixed fallback.
            try { SubdivCollectionData.IDcounter = long.Parse(reader["SubdivIDcounter"]); } catch { SubdivCollectionData.IDcounter = 600000000L; }

            // Each value is parsed on its own, so one missing or malformed attribute does not stop
            // the others from loading.
            try { gridEnvironmentDurationIndex = int.Parse(reader["gridEnvironmentDurationIndex"]); } catch { gridEnvironmentDurationIndex = 0; }
            try { gridCityViewTypeIndex = (ViewByType)(int.Parse(reader["gridCityViewTypeIndex"])); } catch { gridCityViewTypeIndex = ViewByType.Group; }

            // Each section reads from the same reader positioned on SettingsData, and any
            // exception it throws is ignored. Sections with no legacy values keep what they had.
            try { CoordinateSettings.Load(reader); } catch { }
            try { EnvironmentalSettings.Load(reader); } catch { }
            try { PlanSettings.Load(reader); } catch { }
            try { SectionSettings.Load(reader); } catch { }
            try { PrintSettings.Load(reader); } catch { }
            try { SunSkySettings.Load(reader, false); } catch { }
        }
        #endregion

        #region Variables

        /// <summary>
        /// These six properties read and write CoordinateSettings directly, so the values are
        /// stored only once, in the coordinate section, and Copy and Save pick them up from there.
        /// </summary>
        public float ZeroPointX
        {
            get { return CoordinateSettings.ZeroPoint.X; }
            set { CoordinateSettings.ZeroPoint.X = value; }
        }
        public float ZeroPointY
        {
            get { return CoordinateSettings.ZeroPoint.Y; }
            set { CoordinateSettings.ZeroPoint.Y = value; }
        }
        public float ZeroPointZ
        {
            get { return CoordinateSettings.ZeroPoint.Z; }
            set { CoordinateSettings.ZeroPoint.Z = value; }
        }
        public float CentrePointX
        {
            get { return CoordinateSettings.CentrePoint.X; }
            set { CoordinateSettings.CentrePoint.X = value; }
        }
        public float CentrePointY
        {
            get { return CoordinateSettings.CentrePoint.Y; }
            set { CoordinateSettings.CentrePoint.Y = value; }
        }
        public float CentrePointZ
        {
            get { return CoordinateSettings.CentrePoint.Z; }
            set { CoordinateSettings.CentrePoint.Z = value; }
        }

        #endregion

        /// <summary>
        /// Keeps NorthAzimuth equal to the coordinate section's value each time the event fires.
        /// </summary>
        private void CoordinateSettings_onNorthAzimuthChanged()
        {
            NorthAzimuth = CoordinateSettings.NorthAzimuth;
        }
    }
}
