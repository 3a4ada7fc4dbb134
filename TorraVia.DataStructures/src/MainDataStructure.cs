using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using TorraVia.DataStructures.Appraisal;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.GeneralObjects;
using TorraVia.DataStructures.GlobalObjects;
using TorraVia.DataStructures.GraphicsObjects;
using TorraVia.DataStructures.Liveability;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;

namespace TorraVia.DataStructures
{
    /// <summary>
    /// The whole model: settings, defaults, the network, blocks and objects, groups and phases,
    /// appraisal, statistics, selection. Saved and loaded as one MainData element.
    /// </summary>
    public class MainDataStructure
    {
        /// <summary>
        /// Last step reached by the statistics calculation.
        /// </summary>
        public static string errorString = "";

        /// <summary>
        /// Every part is created here, so a new model never holds a null part. CopyUndo and Load
        /// fill most of them in place.
        /// </summary>
        public SettingsData Settings = new SettingsData();
        public DefaultsData Defaults = new DefaultsData();
        public BlockCollectionData Blocks = new BlockCollectionData();
        public BlockCollectionData NewBlocks = new BlockCollectionData();
        public RouteCollectionData Routes = new RouteCollectionData();
        public RouteCollectionData NewRoutes = new RouteCollectionData();
        public NodeCollectionData Nodes = new NodeCollectionData();
        public NodeCollectionData NewNodes = new NodeCollectionData();
        public TreeCollectionData Trees = new TreeCollectionData();
        public CityItemCollectionData CityItems = new CityItemCollectionData();
        public GeneralObjectCollectionData GeneralObjects = new GeneralObjectCollectionData();
        public GraphicsObjectCollectionData GraphicsObjects = new GraphicsObjectCollectionData();
        public GroupCollectionData Groups = new GroupCollectionData();
        public PhaseCollectionData Phases = new PhaseCollectionData();
        public TriggerPointCollectionData Triggers = new TriggerPointCollectionData();
        public CostValueItemCollectionData CostsValues = new CostValueItemCollectionData();
        public CostValueItemCollectionData DefaultCostsValues = new CostValueItemCollectionData();
        public StatsData Stats = new StatsData();
        public MovementData Movement = new MovementData();
        public CustomVariableDataCollection CustomVariables = new CustomVariableDataCollection();
        public SelectionData Selection = new SelectionData();
        public ModifyData Modify = new ModifyData();
        public CityObjectMeshCollectionData CityObjectMeshesFile = new CityObjectMeshCollectionData();
        public CityObjectMeshCollectionData CityObjectMeshesEmbedded = new CityObjectMeshCollectionData();
        public ShadingLibraryData shadingLibrary = new ShadingLibraryData();
        public ShadingTypeCollection ShadingCollection = new ShadingTypeCollection();
        public LiveabilityDistanceCollectionData LiveabilityDistanceSettings = new LiveabilityDistanceCollectionData();
        public DXFBaseMapCollectionData DXFBaseMaps = new DXFBaseMapCollectionData();
        public ImagePlaneCollectionData ImagePlanes = new ImagePlaneCollectionData();

        public MainDataStructure()
        {
            // The body runs after all field initializers, so Defaults, Blocks and the shading
            // objects already exist here.
            ShadingCollection.PopulateWithHatchStyles();
            Blocks.DefaultOpenSpaceColors = Defaults.DefaultOpenSpaceColors;
            // Enum.GetValues lists the use types in ascending order of value, so entry i belongs
            // to the i-th use type in that order. It lines up with the enum value only while the
            // values run 0, 1, 2 with no gaps.
            Blocks.DefaultUseColors = Array.ConvertAll((FloorData.UseTypes[])Enum.GetValues(typeof(FloorData.UseTypes)), Defaults.GetDefaultFloorUseColor);
            // Given the whole model after the lines above. Load calls it again once a file has
            // been read.
            shadingLibrary.Initialize(this);
        }

        /// <summary>
        /// Deep copy of the model into the existing target, which keeps its identity, its Stats and
        /// its Selection. Image planes, base maps, library meshes, shading and Modify are shared.
        /// </summary>
        public static void CopyUndo(MainDataStructure from, MainDataStructure to)
        {
            // Targets are filled in place, so every part of to must already exist, as a
            // constructed model ensures.
            SettingsData.Copy(from.Settings, to.Settings);
            DefaultsData.Copy(from.Defaults, to.Defaults);
            BlockCollectionData.Copy(from.Blocks, to.Blocks);
            BlockCollectionData.Copy(from.NewBlocks, to.NewBlocks);
            CopyRoutes(from.Routes, to.Routes);
            CopyRoutes(from.NewRoutes, to.NewRoutes);
            CopyNodes(from.Nodes, to.Nodes);
            CopyNodes(from.NewNodes, to.NewNodes);
            to.Trees.Clear();
            foreach (TreeData t in from.Trees) to.Trees.AddCopy(t);
            to.GraphicsObjects.Clear();
            foreach (GraphicsObjectData g in from.GraphicsObjects) to.GraphicsObjects.AddCopy(g);
            to.CityItems.ClearAll();
            foreach (CityItemData c in from.CityItems) to.CityItems.AddCopy(c);
            to.GeneralObjects.ClearAll();
            foreach (GeneralObjectData g in from.GeneralObjects) to.GeneralObjects.AddCopy(g);
            to.Groups.Clear();
            // A fresh GroupData per entry keeps the copy apart from the source groups. Phases and
            // triggers follow the same pattern.
            foreach (GroupData g in from.Groups) { GroupData copy = new GroupData(); GroupData.Copy(g, copy); to.Groups.Add(copy); }
            to.Phases.Clear();
            foreach (PhaseData p in from.Phases) { PhaseData copy = new PhaseData(); PhaseData.Copy(p, copy); to.Phases.Add(copy); }
            to.Triggers.Clear();
            foreach (TriggerPointData t in from.Triggers) { TriggerPointData copy = new TriggerPointData(); TriggerPointData.Copy(t, copy); to.Triggers.Add(copy); }
            CostValueItemCollectionData.Copy(from.CostsValues, to.CostsValues);
            CostValueItemCollectionData.Copy(from.DefaultCostsValues, to.DefaultCostsValues);
            MovementData.Copy(from.Movement, to.Movement);
            CustomVariableDataCollection.Copy(from.CustomVariables, to.CustomVariables);
            LiveabilityDistanceCollectionData.Copy(from.LiveabilityDistanceSettings, to.LiveabilityDistanceSettings);
            // Embedded meshes are deep-copied, while the file meshes below are shared by
            // reference.
            CityObjectMeshCollectionData.Copy(from.CityObjectMeshesEmbedded, to.CityObjectMeshesEmbedded);
            // From here on both models hold the same objects for these parts, so a change made
            // through either model shows in the other.
            to.ImagePlanes = from.ImagePlanes;
            to.DXFBaseMaps = from.DXFBaseMaps;
            to.CityObjectMeshesFile = from.CityObjectMeshesFile;
            to.shadingLibrary = from.shadingLibrary;
            to.ShadingCollection = from.ShadingCollection;
            to.Modify = from.Modify;
        }

        private static void CopyRoutes(RouteCollectionData from, RouteCollectionData to)
        {
            to.ClearAll();
            // Passing the source ID keeps route IDs equal across the copy, so anything that refers
            // to a route by ID still finds it.
            foreach (RouteData r in from) to.AddCopy(r, r.ID);
            // Set after the adds, so the source's counter is the final value whatever the adds did
            // to it.
            to.MaxRouteIndex = from.MaxRouteIndex;
        }

        private static void CopyNodes(NodeCollectionData from, NodeCollectionData to)
        {
            to.ClearAll();
            foreach (NodeData n in from) to.AddCopy(n);
            // As for routes, set after the adds so the source's counter wins.
            to.MaxNodeIndex = from.MaxNodeIndex;
        }

        /// <summary>
        /// Writes the library meshes that the model uses to fileName. With null nothing is written,
        /// since Save embeds the used library meshes in the model itself.
        /// </summary>
        public void UnloadRequiredCityItemMeshesToFile(string fileName)
        {
            if (fileName == null) return;
            // Numbers formatted with plain ToString follow the current culture. The invariant
            // culture keeps the file independent of the user's settings while it is written.
            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // With a null encoding XmlTextWriter writes UTF-8.
            XmlTextWriter writer = new XmlTextWriter(fileName, null);
            // The finally closes the file and restores the caller's culture even when saving
            // throws.
            try { CityObjectMeshesFile.Save(writer, CityItems, GeneralObjects, Blocks); }
            finally { writer.Close(); Thread.CurrentThread.CurrentCulture = oldCulture; }
        }

        /// <summary>
        /// Writes one MainData element: the movement attributes, then each part through its own Save.
        /// </summary>
        public void Save(XmlTextWriter writer, string parentFileName)
        {
            // Movement.Save writes only attributes, so it has to run while the writer is still on
            // this start tag, before any child element is opened. Save does not change the culture
            // itself, so every number written here follows the caller's culture.
            writer.WriteStartElement("MainData");
            Movement.Save(writer);
            Settings.Save(writer);
            // These element names are the ones Load switches on, so a name changed here has to
            // change there too.
            Settings.BlockShading3DSettings.Save(writer, "BlockShading3DSettings");
            Settings.blockLabelSettings.Save(writer, "BlockLabelSettings");
            Settings.RouteShading3DSettings.Save(writer, "RouteShading3DSettings");
            Settings.routeLabelSettings.Save(writer, "RouteLabelSettings");
            Defaults.Save(writer);
            Groups.Save(writer);
            Phases.Save(writer);
            Nodes.Save(writer);
            Routes.Save(writer);
            Blocks.Save(writer);
            Trees.Save(writer);
            CityItems.Save(writer);
            GeneralObjects.Save(writer);
            GraphicsObjects.Save(writer);
            Triggers.Save(writer);
            CostsValues.Save(writer);
            // CostsValues and DefaultCostsValues share a type, so the second gets its own element
            // name to tell them apart on load.
            DefaultCostsValues.Save(writer, "DefaultCostsValues");
            CustomVariables.Save(writer);
            LiveabilityDistanceSettings.Save(writer);
            DXFBaseMaps.Save(writer);
            ImagePlanes.Save(writer);
            shadingLibrary.Save(writer);
            // The global instances are written into every model file.
            CustomData.Instance.Save(writer);
            CustomLandUsesLibraryData.Instance.Save(writer);
            // Both mesh collections sit in named wrapper elements so Load can route each to the
            // right collection.
            writer.WriteStartElement("CityObjectMeshesEmbedded");
            CityObjectMeshesEmbedded.Save(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("CityObjectMeshesFile");
            // Receives the same objects as UnloadRequiredCityItemMeshesToFile.
            CityObjectMeshesFile.Save(writer, CityItems, GeneralObjects, Blocks);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a MainData element (the reader on its start tag): each direct child goes to the Load
        /// of its part. Custom data and custom land uses load into their global instances.
        /// </summary>
        public void Load(XmlReader reader)
        {
            // The movement attributes sit on the MainData start tag where the reader starts, so
            // they must be read before the reader moves into the children.
            Movement.Load(reader);
            XmlReader subReader = reader.ReadSubtree();
            // The first Read lands on MainData itself. Its depth plus one is the depth of the
            // direct children.
            subReader.Read();
            int childDepth = subReader.Depth + 1;
            while (subReader.Read())
            {
                // Deeper elements are left to each part's own Load, and names not in the switch
                // are passed over, so extra content does not stop the load.
                if (subReader.NodeType != XmlNodeType.Element || subReader.Depth != childDepth) continue;
                switch (subReader.Name)
                {
                    case "SettingsData": Settings.Load(subReader); break;
                    case "BlockShading3DSettings": Settings.BlockShading3DSettings.Load(subReader); break;
                    case "BlockLabelSettings": Settings.blockLabelSettings.Load(subReader); break;
                    case "RouteShading3DSettings": Settings.RouteShading3DSettings.Load(subReader); break;
                    case "RouteLabelSettings": Settings.routeLabelSettings.Load(subReader); break;
                    case "DefaultsData": Defaults.Load(subReader); break;
                    case "GroupCollectionData": Groups.Load(subReader); break;
                    case "PhaseCollectionData": Phases.Load(subReader); break;
                    case "NodeCollectionData": Nodes.Load(subReader); break;
                    case "RouteCollectionData": Routes.Load(subReader); break;
                    case "BlockCollectionData": Blocks.Load(subReader); break;
                    case "TreeCollectionData": Trees.Load(subReader); break;
                    case "CityItemCollectionData": CityItems.Load(subReader); break;
                    case "GeneralObjectCollectionData": GeneralObjects.Load(subReader); break;
                    case "GraphicsObjectCollectionData": GraphicsObjects.Load(subReader); break;
                    case "TriggerPointCollectionData": Triggers.Load(subReader); break;
                    case "CostValueItemCollectionData": CostsValues.Load(subReader); break;
                    case "DefaultCostsValues": DefaultCostsValues.Load(subReader); break;
                    case "CustomVariableDataCollection": CustomVariables.Load(subReader); break;
                    case "LiveabilityDistanceCollectionData": LiveabilityDistanceSettings.Load(subReader); break;
                    case "DXFBaseMapCollectionData": DXFBaseMaps.Load(subReader); break;
                    case "ImagePlaneCollectionData": ImagePlanes.Load(subReader); break;
                    case "ShadingLibraryData": shadingLibrary.Load(subReader); break;
                    case "CustomData": CustomData.Instance.Load(subReader); break;
                    case "CustomLandUsesLibraryData": CustomLandUsesLibraryData.Instance.Load(subReader); break;
                    case "CityObjectMeshesEmbedded": CityObjectMeshesEmbedded.Load(subReader); break;
                    case "CityObjectMeshesFile": CityObjectMeshesFile.Load(subReader); break;
                }
            }
            // A file with no groups or phases, or without those elements, still leaves the model
            // with the Reset content rather than none.
            if (Groups.Count == 0) Groups.Reset();
            if (Phases.Count == 0) Phases.Reset();
            // Run again after loading so it works from the loaded parts.
            shadingLibrary.Initialize(this);
            // Called last, once every part including the custom data has been read.
            CustomData.Instance.CustomDataChange(this);
        }
    }
}
