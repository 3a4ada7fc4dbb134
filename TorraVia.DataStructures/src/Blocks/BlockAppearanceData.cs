/*
 * Holds the settings for placing 3D models and trees on a block, writes them to XML and reads them
 * back, and builds the model and tree placement lists from the block's geometry.
 * GenerateModelLocations walks each inside corner polygon and skips sides whose neighbouring route
 * hides route objects. It then turns the placement mode into a spacing and steps models along the
 * remaining perimeter, using a Random seeded from ModelSeed. GenerateTreeLocations sprays trees
 * over each polygon's bounding square and keeps those inside the polygon. Each placement list
 * stores a HashKey summed from its inputs and rebuilds only when a new sum differs; -1 marks a
 * cleared list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Xml;
using System.Xml.Linq;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.Utils;
using SharpDX;

namespace TorraVia.DataStructures.Blocks
{
    /// <summary>
    /// Appearance settings that a BlockData reaches through BlockAppearance; the placement lists it
    /// owns are rebuilt from these fields by the nested collections.
    /// </summary>
    public class BlockAppearanceData
    {
        public double AdditionalSetbackModels = 10;
        /// <summary>
        /// Chooses how GenerateModelLocations gets its spacing: PerDwelling divides the perimeter
        /// by the rounded dwellings/DwellingsPerModel, TotalNumber divides it by ModelTotalNumber,
        /// and Spacing takes ModelSpacing as it is.
        /// </summary>
        public enum ModelPlacementTypes
        {
            PerDwelling, TotalNumber, Spacing
        }
        public ModelPlacementTypes ModelPlacementType = ModelPlacementTypes.Spacing;
        public double DwellingsPerModel = 1;
        public double ModelSpacing = 20;
        public int ModelTotalNumber = 10;

        public bool isDraw3DModels;
        /// <summary>
        /// ModelMeshID and isModelMeshEmbedded are parallel arrays: entry i gives a mesh ID and
        /// whether it is looked up among embedded or file meshes. Model generation clears the list
        /// unless both are non-null, non-empty and of equal length.
        /// </summary>
        public long[] ModelMeshID;
        public bool[] isModelMeshEmbedded;
        /// <summary>
        /// Seeds the Random used for the start offset and mesh choice, so the same seed and
        /// geometry reproduce the same placement.
        /// </summary>
        public int ModelSeed;
        public bool isModelAutoOrientation = true;
        /// <summary>
        /// With auto orientation this is added to each side's direction angle; without it, it is
        /// the orientation of every model.
        /// </summary>
        public double OrientationAuto;
        /// <summary>
        /// Cached output of GenerateModelLocations, valid for the inputs summed into its HashKey.
        /// </summary>
        public ModelLocationDataCollection ModelLocations;

        public double AdditionalSetbackTrees = 20;
        public double TreeDensity = 0.001;
        public string TreeType = "Default";

        /// <summary>
        /// Template tree handed to the spray generator; its size and colours also feed the tree
        /// HashKey.
        /// </summary>
        public TreeData TreeDataBlock;
        /// <summary>
        /// The four variation values are passed straight to ConstructTreeSprayCollection and each
        /// is added to the tree HashKey.
        /// </summary>
        public int TreeSprayVariationColor = 50;
        public int TreeSprayVariationHeight = 50;
        public int TreeSprayVariationWidth = 50;
        public int TreeSprayVariationClustering = 50;
        public int TreeSeed;
        public TreeCollectionData TreeLocations;
        public bool isDrawTrees;

        /// <summary>
        /// Creates the three sub-objects up front, because Copy, Save and both generators
        /// dereference them without null checks.
        /// </summary>
        public BlockAppearanceData()
        {
            TreeDataBlock = new TreeData();
            ModelLocations = new ModelLocationDataCollection();
            TreeLocations = new TreeCollectionData();
        }


        /// <summary>
        /// Deep copy. The two mesh arrays are cloned, but only when the source array is non-null;
        /// otherwise the target keeps whatever array it had. Both location lists are rebuilt from
        /// fresh objects, so source and target share no entries.
        /// </summary>
        public static void Copy(BlockAppearanceData fromBlockAppearanceData, BlockAppearanceData toBlockAppearanceData)
        {
            toBlockAppearanceData.isDraw3DModels = fromBlockAppearanceData.isDraw3DModels;
            toBlockAppearanceData.AdditionalSetbackModels = fromBlockAppearanceData.AdditionalSetbackModels;
            if (fromBlockAppearanceData.ModelMeshID != null)
            {
                toBlockAppearanceData.ModelMeshID = (long[])fromBlockAppearanceData.ModelMeshID.Clone();
            }
            if (fromBlockAppearanceData.isModelMeshEmbedded != null)
            {
                toBlockAppearanceData.isModelMeshEmbedded = (bool[])fromBlockAppearanceData.isModelMeshEmbedded.Clone();
            }
            toBlockAppearanceData.ModelPlacementType = fromBlockAppearanceData.ModelPlacementType;
            toBlockAppearanceData.DwellingsPerModel = fromBlockAppearanceData.DwellingsPerModel;
            toBlockAppearanceData.ModelSpacing = fromBlockAppearanceData.ModelSpacing;
            toBlockAppearanceData.ModelTotalNumber = fromBlockAppearanceData.ModelTotalNumber;
            toBlockAppearanceData.ModelSeed = fromBlockAppearanceData.ModelSeed;
            toBlockAppearanceData.isModelAutoOrientation = fromBlockAppearanceData.isModelAutoOrientation;
            toBlockAppearanceData.OrientationAuto = fromBlockAppearanceData.OrientationAuto;
            toBlockAppearanceData.isDrawTrees = fromBlockAppearanceData.isDrawTrees;
            toBlockAppearanceData.AdditionalSetbackTrees = fromBlockAppearanceData.AdditionalSetbackTrees;
            toBlockAppearanceData.TreeDensity = fromBlockAppearanceData.TreeDensity;
            toBlockAppearanceData.TreeType = fromBlockAppearanceData.TreeType;
            toBlockAppearanceData.TreeSeed = fromBlockAppearanceData.TreeSeed;
            toBlockAppearanceData.TreeSprayVariationColor = fromBlockAppearanceData.TreeSprayVariationColor;
            toBlockAppearanceData.TreeSprayVariationHeight = fromBlockAppearanceData.TreeSprayVariationHeight;
            toBlockAppearanceData.TreeSprayVariationWidth = fromBlockAppearanceData.TreeSprayVariationWidth;
            toBlockAppearanceData.TreeSprayVariationClustering = fromBlockAppearanceData.TreeSprayVariationClustering;
            // Copies into the target's existing TreeDataBlock instead of replacing it, so that
            // object must already exist, as the constructor ensures.
            TreeData.Copy(fromBlockAppearanceData.TreeDataBlock, toBlockAppearanceData.TreeDataBlock);

            // The HashKey travels with the copied list, so the target treats the copied locations
            // as current and regenerates only once its own inputs change the sum.
            toBlockAppearanceData.ModelLocations.HashKey = fromBlockAppearanceData.ModelLocations.HashKey;
            toBlockAppearanceData.ModelLocations.Clear();
            ModelLocationData newModelLocation;
            for (int i = 0; i < fromBlockAppearanceData.ModelLocations.Count; i++)
            {
                newModelLocation = new ModelLocationData();
                ModelLocationData.Copy(fromBlockAppearanceData.ModelLocations[i], newModelLocation);
                toBlockAppearanceData.ModelLocations.Add(newModelLocation);
            }


            toBlockAppearanceData.TreeLocations.HashKey = fromBlockAppearanceData.TreeLocations.HashKey;
            toBlockAppearanceData.TreeLocations.Clear();
            TreeData newTreeData;
            for (int i = 0; i <= fromBlockAppearanceData.TreeLocations.Count - 1; i++)
            {
                newTreeData = new TreeData();
                TreeData.Copy(fromBlockAppearanceData.TreeLocations[i], newTreeData);
                toBlockAppearanceData.TreeLocations.Add(newTreeData);
            }
        }

        /// <summary>
        /// Writes one BlockAppearanceData element holding the settings as attributes and the
        /// template tree as a child element. Numbers go through ToString and come back through
        /// Parse, both of which use the current culture.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("BlockAppearanceData");
            writer.WriteAttributeString("isDraw3DModels", isDraw3DModels.ToString());
            writer.WriteAttributeString("AdditionalSetbackModels", AdditionalSetbackModels.ToString());
            Utils.XML.SaveXML("ModelMeshID", ModelMeshID, writer);
            Utils.XML.SaveXML("isModelMeshEmbedded", isModelMeshEmbedded, writer);
            // The placement type is stored by enum name, which Load matches back against the
            // names.
            writer.WriteAttributeString("ModelPlacementType", Enum.GetName(typeof(ModelPlacementTypes), ModelPlacementType));
            writer.WriteAttributeString("DwellingsPerModel", DwellingsPerModel.ToString());
            writer.WriteAttributeString("ModelSpacing", ModelSpacing.ToString());
            writer.WriteAttributeString("ModelTotalNumber", ModelTotalNumber.ToString());
            writer.WriteAttributeString("ModelSeed", ModelSeed.ToString());
            writer.WriteAttributeString("isModelAutoOrientation", isModelAutoOrientation.ToString());
            writer.WriteAttributeString("OrientationAuto", OrientationAuto.ToString());
            writer.WriteAttributeString("isDrawTrees", isDrawTrees.ToString());
            writer.WriteAttributeString("AdditionalSetbackTrees", AdditionalSetbackTrees.ToString());
            writer.WriteAttributeString("TreeDensity", TreeDensity.ToString());
            writer.WriteAttributeString("TreeSeed", TreeSeed.ToString());
            writer.WriteAttributeString("TreeType", TreeType.ToString());
            writer.WriteAttributeString("TreeSprayVariationColor", TreeSprayVariationColor.ToString());
            writer.WriteAttributeString("TreeSprayVariationHeight", TreeSprayVariationHeight.ToString());
            writer.WriteAttributeString("TreeSprayVariationWidth", TreeSprayVariationWidth.ToString());
            writer.WriteAttributeString("TreeSprayVariationClustering", TreeSprayVariationClustering.ToString());
            // The child element is written last because an XmlWriter accepts no further attributes
            // once element content has started.
            TreeDataBlock.Save(writer, "TreeDataBlock");
            writer.WriteEndElement();
        }

        /// <summary>
        /// The reader must be positioned on a BlockAppearanceData element. A missing attribute
        /// returns null, which makes the bool, int and double Parse calls throw, while a missing
        /// TreeType simply leaves the field null.
        /// </summary>
        public void Load(XmlReader reader)
        {
            isDraw3DModels = bool.Parse(reader["isDraw3DModels"]);
            AdditionalSetbackModels = double.Parse(reader["AdditionalSetbackModels"]);
            ModelMeshID = Utils.XML.LoadXMLLongArray("ModelMeshID", reader);
            isModelMeshEmbedded = Utils.XML.LoadXMLBoolArray("isModelMeshEmbedded", reader);
            // An unknown or missing name falls back to PerDwelling, not to the Spacing default set
            // by the field initializer.
            ModelPlacementType = ModelPlacementTypes.PerDwelling;
            foreach (ModelPlacementTypes aPlacementType in Enum.GetValues(typeof(ModelPlacementTypes)))
            {
                if (Enum.GetName(typeof(ModelPlacementTypes), aPlacementType) == reader["ModelPlacementType"])
                {
                    ModelPlacementType = aPlacementType;
                    break;
                }
            }
            isModelAutoOrientation = bool.Parse(reader["isModelAutoOrientation"]);
            OrientationAuto = double.Parse(reader["OrientationAuto"]);
            DwellingsPerModel = double.Parse(reader["DwellingsPerModel"]);
            ModelSpacing = double.Parse(reader["ModelSpacing"]);
            ModelTotalNumber = int.Parse(reader["ModelTotalNumber"]);
            ModelSeed = int.Parse(reader["ModelSeed"]);
            isDrawTrees = bool.Parse(reader["isDrawTrees"]);
            AdditionalSetbackTrees = double.Parse(reader["AdditionalSetbackTrees"]);
            TreeDensity = double.Parse(reader["TreeDensity"]);
            TreeSeed = int.Parse(reader["TreeSeed"]);
            TreeType = reader["TreeType"];
            TreeSprayVariationColor = int.Parse(reader["TreeSprayVariationColor"]);
            TreeSprayVariationHeight = int.Parse(reader["TreeSprayVariationHeight"]);
            TreeSprayVariationWidth = int.Parse(reader["TreeSprayVariationWidth"]);
            TreeSprayVariationClustering = int.Parse(reader["TreeSprayVariationClustering"]);

            // ReadSubtree limits the loop to this element and its descendants. The first Read
            // lands on the element itself, and the loop then passes the reader to
            // TreeDataBlock.Load when it meets the TreeDataBlock child.
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "TreeDataBlock")
                {
                    TreeDataBlock.Load(reader);
                }
            }
        }

        /// <summary>
        /// One placed model: which mesh to draw, where it stands and how it is turned.
        /// </summary>
        public class ModelLocationData
        {
            public long MeshID;
            public bool isMeshEmbedded;
            public Vector3 Position;
            public float Orientation;

            /// <summary>
            /// The embedded flag selects the mesh collection to search; a non-negative index from
            /// GetIndexFromID means the mesh is present.
            /// </summary>
            public bool GetIsMeshDataExists(MainDataStructure mainData)
            {
                if (isMeshEmbedded)
                {
                    return (mainData.CityObjectMeshesEmbedded.GetIndexFromID(MeshID) >= 0);
                }
                else
                {
                    return (mainData.CityObjectMeshesFile.GetIndexFromID(MeshID) >= 0);
                }
            }
            /// <summary>
            /// Uses the same embedded-or-file choice as GetIsMeshDataExists, so calling that first
            /// tells whether this lookup will find the ID.
            /// </summary>
            public CityObjectMeshData GetMesh(MainDataStructure mainData)
            {
                if (isMeshEmbedded)
                {
                    return (mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(MeshID));
                }
                else
                {
                    return (mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(MeshID));
                }

            }


            /// <summary>
            /// Copies field by field; Vector3 is a SharpDX struct, so Position is copied by value.
            /// </summary>
            public static void Copy(ModelLocationData fromModelLocationData, ModelLocationData toModelLocationData)
            {
                toModelLocationData.MeshID = fromModelLocationData.MeshID;
                toModelLocationData.isMeshEmbedded = fromModelLocationData.isMeshEmbedded;
                toModelLocationData.Position = fromModelLocationData.Position;
                toModelLocationData.Orientation = fromModelLocationData.Orientation;
            }
        }
        /// <summary>
        /// A list of placed models plus the HashKey of the inputs it was generated from.
        /// </summary>
        public class ModelLocationDataCollection : List<ModelLocationData>
        {
            const int MaxNumberOfModelsPerBlock = 500; //limits the number of models placed in very dense blocks
            /// <summary>
            /// -1 means cleared or never generated, so the next call with valid input rebuilds the
            /// list.
            /// </summary>
            public double HashKey = -1;
            public void GenerateModelLocations(BlockData aBlockData, RouteCollectionData RouteCollection)
            {
                BlockAppearanceData aBlockAppearanceData = aBlockData.BlockAppearance;
                Vector3[][] InsideCornerPointsArrayModels = aBlockData.InsideCornerPointsArrayModels;
                long[][] InsideCornerPointsArrayModelsID = aBlockData.InsideCornerPointsArrayModelsID;

                bool isInterceptOutsideBlock = false;

                // Dwelling count; it is used only in PerDwelling mode, both for the key and for
                // the spacing.
                double TotalDwellings = aBlockData.GetNumberOfUnits(out _);
                double newHashKey;
                bool[][] isIgnoreSides;
                double LengthSum;
                double[][] SidesLength;

                // Building and perimeter block types get no models here. Each early exit clears
                // the list and resets HashKey to -1, so a later valid call always regenerates.
                if (aBlockData.Type == BlockData.BlockTypes.Building || aBlockData.Type == BlockData.BlockTypes.PerimeterMixedUse || aBlockData.Type == BlockData.BlockTypes.PerimeterTerraced || InsideCornerPointsArrayModels == null || aBlockAppearanceData == null)
                {
                    Clear();
                    HashKey = -1;
                    return;
                }
                if (InsideCornerPointsArrayModels.Length == 0 || !aBlockAppearanceData.isDraw3DModels || aBlockAppearanceData.ModelMeshID == null || aBlockAppearanceData.isModelMeshEmbedded == null)
                {
                    Clear();
                    HashKey = -1;
                    return;
                }
                // Entry i of both arrays describes one mesh, so the list is cleared when their
                // lengths differ.
                if (aBlockAppearanceData.ModelMeshID.Length == 0 || aBlockAppearanceData.ModelMeshID.Length != aBlockAppearanceData.isModelMeshEmbedded.Length)
                {
                    Clear();
                    HashKey = -1;
                    return;
                }

                // The key is a plain sum of the inputs. An embedded entry adds 13*(i+1), so the
                // same ID counts differently when it is embedded. Example: IDs {5, 7} with only
                // the second embedded give 5 + 7 + 26 = 38.
                newHashKey = 0;
                for (int i = 0; i < aBlockAppearanceData.ModelMeshID.Length; i++)
                {
                    newHashKey += aBlockAppearanceData.ModelMeshID[i];
                    if (aBlockAppearanceData.isModelMeshEmbedded[i])
                    {
                        newHashKey += 13 * (i + 1);
                    }
                }
                // An int-based enum hashes to its value, so this adds 0, 3 or 6 for PerDwelling,
                // TotalNumber and Spacing.
                newHashKey += aBlockAppearanceData.ModelPlacementType.GetHashCode() * 3;
                newHashKey += aBlockAppearanceData.ModelSeed;
                newHashKey += aBlockAppearanceData.ModelSpacing;
                newHashKey += aBlockAppearanceData.ModelTotalNumber;
                newHashKey += aBlockAppearanceData.OrientationAuto;

                if (aBlockData.isFixedBase)
                {
                    newHashKey += 2.123 + aBlockData.FixedBaseLevel;
                }
                // DwellingsPerModel and the dwelling count change the result only in PerDwelling
                // mode, so only then do they enter the key.
                if (aBlockAppearanceData.ModelPlacementType == BlockAppearanceData.ModelPlacementTypes.PerDwelling)
                {
                    newHashKey += aBlockAppearanceData.DwellingsPerModel * 5;
                    newHashKey += TotalDwellings * 7;
                }
                if (aBlockAppearanceData.isModelAutoOrientation)
                {
                    newHashKey += 1;
                }
                //detect sides to ignore
                isIgnoreSides = new bool[InsideCornerPointsArrayModels.Length][];
                // Side k runs from corner k to corner k+1, and the last side wraps back to corner
                // 0. The corner IDs are matched against route node IDs. When IDs are missing,
                // every side stays false and is used.
                for (int i = 0; i < InsideCornerPointsArrayModels.Length; i++)
                {
                    if (InsideCornerPointsArrayModels[i] != null)
                    {
                        isIgnoreSides[i] = new bool[InsideCornerPointsArrayModels[i].Length];
                        if (InsideCornerPointsArrayModelsID != null && InsideCornerPointsArrayModelsID[i] != null)
                        {
                            int j = 0;
                            for (int k = 0; k < InsideCornerPointsArrayModelsID[i].Length; k++)
                            {
                                if (k < InsideCornerPointsArrayModelsID[i].Length - 1)
                                {
                                    j = k + 1;
                                }
                                else
                                {
                                    j = 0;
                                }
                                // Both ends of the side carry the same node ID. The first route
                                // touching that node decides: the side is ignored only if that
                                // route hides objects on both its sides. This branch adds nothing
                                // to the key.
                                if (InsideCornerPointsArrayModelsID[i][k] == InsideCornerPointsArrayModelsID[i][j])
                                {
                                    foreach (RouteData aRoute in RouteCollection)
                                    {
                                        if (aRoute.fromNodeID == InsideCornerPointsArrayModelsID[i][k] || aRoute.toNodeID == InsideCornerPointsArrayModelsID[i][k])
                                        {
                                            isIgnoreSides[i][k] = aRoute.leftSide.isHideRouteObjects && aRoute.rightSide.isHideRouteObjects;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // The route between the two nodes decides the side. If it runs
                                    // from corner k's node, its left side faces the block;
                                    // otherwise its right side does. 17 or 23 is then added to the
                                    // key, so toggling hiding forces a rebuild.
                                    RouteData aRoute = RouteCollection.GetRouteFromNodeID(InsideCornerPointsArrayModelsID[i][k], InsideCornerPointsArrayModelsID[i][j]);
                                    if (aRoute != null)
                                    {
                                        if (aRoute.fromNodeID == InsideCornerPointsArrayModelsID[i][k])
                                        {
                                            isIgnoreSides[i][k] = aRoute.leftSide.isHideRouteObjects;
                                        }
                                        else
                                        {
                                            isIgnoreSides[i][k] = aRoute.rightSide.isHideRouteObjects;
                                        }
                                        if (isIgnoreSides[i][k])
                                        {
                                            newHashKey += 17;
                                        }
                                        else
                                        {
                                            newHashKey += 23;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //detect block size
                LengthSum = 0;
                // SidesLength keeps every side's length for the placement loop, while LengthSum,
                // the usable perimeter, counts only sides that are not ignored.
                SidesLength = new double[InsideCornerPointsArrayModels.Length][];
                for (int i = 0; i < InsideCornerPointsArrayModels.Length; i++)
                {
                    if (InsideCornerPointsArrayModels[i] != null)
                    {
                        SidesLength[i] = new double[InsideCornerPointsArrayModels[i].Length];
                        for (int j = 0; j <= InsideCornerPointsArrayModels[i].Length - 1; j++)
                        {
                            bool isIgnore = false;
                            if (j < InsideCornerPointsArrayModels[i].Length - 1)
                            {
                                SidesLength[i][j] = Utils.Distances.Length2D(InsideCornerPointsArrayModels[i][j + 1] - InsideCornerPointsArrayModels[i][j]);
                                // isIgnoreSides[i] is allocated above for every non-null polygon,
                                // so this index is available whenever SidesLength[i] is.
                                isIgnore = (isIgnoreSides != null && isIgnoreSides[i][j]);

                            }
                            else
                            {
                                SidesLength[i][j] = Utils.Distances.Length2D(InsideCornerPointsArrayModels[i][0] - InsideCornerPointsArrayModels[i][j]);
                                isIgnore = (isIgnoreSides != null && isIgnoreSides[i][j]); 
                            }
                            if (! isIgnore)
                            {
                                LengthSum += SidesLength[i][j];
                            }
                        }
                    }
                }
                newHashKey += LengthSum;


                // Adding the centroid makes a moved block regenerate even when its shape and
                // settings are unchanged.
                newHashKey += aBlockData.Centroid.X + aBlockData.Centroid.Y + aBlockData.Centroid.Z;

                // When the sum is unchanged, the existing list is kept untouched.
                if (newHashKey != HashKey)
                {
                    HashKey = newHashKey;
                    Clear();

                    //calc spacing
                    if (LengthSum <= 0 || ((aBlockAppearanceData.ModelPlacementType == BlockAppearanceData.ModelPlacementTypes.PerDwelling) && ((aBlockAppearanceData.DwellingsPerModel == 0) || (TotalDwellings / aBlockAppearanceData.DwellingsPerModel < 0.5))) || ((aBlockAppearanceData.ModelPlacementType == BlockAppearanceData.ModelPlacementTypes.TotalNumber) && (aBlockAppearanceData.ModelTotalNumber < 0.5)))
                    {
                        return;
                    }
                    double ModelSpacing = 0;

                    if (aBlockAppearanceData.ModelPlacementType == BlockAppearanceData.ModelPlacementTypes.PerDwelling && aBlockAppearanceData.DwellingsPerModel > 0)
                    {
                        if (TotalDwellings / aBlockAppearanceData.DwellingsPerModel < 0.5)
                        {
                            ModelSpacing = 0;
                        }
                        else
                        {
                            // Example: a usable perimeter of 300, with 5 dwellings and 2 per
                            // model, gives 2.5, which rounds away from zero to 3, so the spacing
                            // is 100. Math.Max keeps the divisor at least 1.
                            ModelSpacing = LengthSum / Math.Max(1, Math.Round(TotalDwellings / aBlockAppearanceData.DwellingsPerModel, MidpointRounding.AwayFromZero));
                        }
                    }
                    if (aBlockAppearanceData.ModelPlacementType == BlockAppearanceData.ModelPlacementTypes.Spacing)
                    {
                        ModelSpacing = aBlockAppearanceData.ModelSpacing;
                    }
                    if (aBlockAppearanceData.ModelPlacementType == BlockAppearanceData.ModelPlacementTypes.TotalNumber && aBlockAppearanceData.ModelTotalNumber > 0)
                    {
                        // Example: ModelTotalNumber 10 on a usable perimeter of 300 gives a
                        // spacing of 30.
                        ModelSpacing = LengthSum / aBlockAppearanceData.ModelTotalNumber;
                    }
                    // Puts a floor under the spacing so that one block holds about 500 models at
                    // most. Example: a 20000 perimeter with a spacing of 20 becomes 40. This also
                    // makes a zero or negative Spacing-mode value positive.
                    ModelSpacing = Math.Max(ModelSpacing, LengthSum / MaxNumberOfModelsPerBlock);

                    Random aRandom = new Random(aBlockAppearanceData.ModelSeed);

                    // offset is the distance already walked since the last model. It starts as a
                    // random phase between 0 and 0.8 of a spacing and carries over from one side
                    // and polygon to the next.
                    double offset = ModelSpacing * 0.8 * aRandom.NextDouble();

                    double side_offset = 0;

                    // The lengths were checked equal above; NextDouble stays below 1, so the index
                    // ranges from 0 to highestIndex-1.
                    int highestIndex = Math.Min(aBlockAppearanceData.ModelMeshID.Length, aBlockAppearanceData.isModelMeshEmbedded.Length);
                    int index, j;
                    bool isIgnore;
                    for (int i = 0; i < InsideCornerPointsArrayModels.Length; i++)
                    {
                        if (InsideCornerPointsArrayModels[i] != null && ModelSpacing > 0)
                        {
                            for (int k = 0; k < InsideCornerPointsArrayModels[i].Length; k++)
                            {
                                if (k < InsideCornerPointsArrayModels[i].Length - 1)
                                {
                                    j = k + 1;
                                }
                                else
                                {
                                    j = 0;
                                }

                                isIgnore = (isIgnoreSides != null && isIgnoreSides[i][k]);

                                // Ignored and zero-length sides are skipped without touching
                                // offset, so the walked distance resumes on the next used side.
                                if (SidesLength[i][k] > 0 && ! isIgnore)
                                {
                                    side_offset = 0;
                                    // A model is placed at side_offset + (spacing - offset)
                                    // whenever the rest of the side reaches past the spacing, and
                                    // offset then resets. Otherwise the remainder is added to
                                    // offset and the side ends. Example: side 50, spacing 20,
                                    // offset 5 puts models at 15 and 35 and carries 15 over, so
                                    // the next side gets its first model at 5.
                                    do
                                    {
                                        if (offset + (SidesLength[i][k] - side_offset) > ModelSpacing)
                                        {
                                            ModelLocationData newAppLocation = new ModelLocationData();

                                            index = (int)(aRandom.NextDouble() * highestIndex);
                                            newAppLocation.isMeshEmbedded = aBlockAppearanceData.isModelMeshEmbedded[index];
                                            newAppLocation.MeshID = aBlockAppearanceData.ModelMeshID[index];

                                            newAppLocation.Position = InsideCornerPointsArrayModels[i][k] + ((InsideCornerPointsArrayModels[i][j] - InsideCornerPointsArrayModels[i][k]) * (float)((side_offset + ModelSpacing - offset) / SidesLength[i][k]));
                                            // The interpolated point is replaced by the block
                                            // intercept at its X and Y, which gives the model its
                                            // height on the block surface.
                                            newAppLocation.Position = aBlockData.GetFlatBlockInterceptAtXY(newAppLocation.Position.X, newAppLocation.Position.Y, out isInterceptOutsideBlock);
                                            if (aBlockAppearanceData.isModelAutoOrientation)
                                            {
                                                // The side direction from corner k to corner j sets
                                                // the facing, and OrientationAuto is added on top of
                                                // it.
                                                newAppLocation.Orientation = Utils.Angles.GetAngle(InsideCornerPointsArrayModels[i][j] - InsideCornerPointsArrayModels[i][k]) + (float)aBlockAppearanceData.OrientationAuto;
                                            }
                                            else
                                            {
                                                newAppLocation.Orientation = (float)aBlockAppearanceData.OrientationAuto;
                                            }
                                            Add(newAppLocation);

                                            side_offset += ModelSpacing - offset;
                                            offset = 0;
                                        }
                                        else
                                        {
                                            offset += SidesLength[i][k] - side_offset;
                                            side_offset = SidesLength[i][k];
                                        }
                                    }
                                    while (side_offset < SidesLength[i][k]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A typed wrapper over the non-generic CollectionBase: the indexer and Add cast to
        /// TreeData, and Clear comes from the base class.
        /// </summary>
        public class TreeCollectionData : System.Collections.CollectionBase
        {
            public double HashKey = -1;

            public TreeData this[int i]
            {
                get { return (TreeData)(List[i]); }
                set { List[i] = value; }
            }
            public void Add(TreeData aTree)
            {
                List.Add(aTree);
            }

            /// <summary>
            /// Rebuilds tree positions for each polygon of InsideCornerPointsArrayTrees when the
            /// summed key changes. Unlike models, trees ignore route hiding and fill the polygon
            /// interior.
            /// </summary>
            public void GenerateTreeLocations(BlockData aBlockData, BlockAppearanceData aBlockAppearanceData, Vector3[][] InsideCornerPointsArrayTrees)
            {
                double newHashKey;
                double LengthSum;

                bool isInterceptOutsideBlock = false;
                float lowX, lowY, highX, highY;


                double[][] SidesLength;

                // Building blocks, missing polygons, missing settings and a disabled tree flag all
                // clear the list and reset HashKey to -1.
                if (aBlockData.Type == BlockData.BlockTypes.Building || InsideCornerPointsArrayTrees == null || aBlockAppearanceData == null)
                {
                    Clear();
                    HashKey = -1;
                    return;
                }
                if (InsideCornerPointsArrayTrees.Length == 0 || !aBlockAppearanceData.isDrawTrees)
                {
                    Clear();
                    HashKey = -1;
                    return;
                }

                newHashKey = 0;
                newHashKey += aBlockAppearanceData.TreeDataBlock.Height;
                newHashKey += aBlockAppearanceData.TreeDataBlock.TrunkColor.ToArgb();
                newHashKey += aBlockAppearanceData.TreeDataBlock.TrunkHeight;
                newHashKey += aBlockAppearanceData.TreeDataBlock.TrunkWidth;
                newHashKey += aBlockAppearanceData.TreeDataBlock.Width;
                newHashKey += aBlockAppearanceData.TreeDataBlock.Color.ToArgb();
                newHashKey += aBlockAppearanceData.TreeDensity;
                newHashKey += aBlockAppearanceData.TreeSprayVariationClustering;
                newHashKey += aBlockAppearanceData.TreeSprayVariationColor;
                newHashKey += aBlockAppearanceData.TreeSprayVariationHeight;
                newHashKey += aBlockAppearanceData.TreeSprayVariationWidth;
                newHashKey += aBlockAppearanceData.TreeSeed;
                newHashKey += aBlockData.GroupID;
                newHashKey += aBlockData.PhaseID;

                // Adds 1 for the perimeter types, so switching between them and other block types
                // changes the key.
                if (aBlockData.Type == BlockData.BlockTypes.PerimeterTerraced || aBlockData.Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    newHashKey += 1;
                }


                if (aBlockData.isFixedBase)
                {
                    newHashKey += 2.123 + aBlockData.FixedBaseLevel;
                }

                newHashKey += aBlockData.Centroid.X + aBlockData.Centroid.Y + aBlockData.Centroid.Z;

                //detect block size
                LengthSum = 0;
                // Here LengthSum counts every side and serves only as part of the key; it plays no
                // part in how many trees are placed.
                SidesLength = new double[InsideCornerPointsArrayTrees.Length][];
                for (int i = 0; i <= InsideCornerPointsArrayTrees.Length - 1; i++)
                {
                    if (InsideCornerPointsArrayTrees[i] != null)
                    {
                        SidesLength[i] = new double[InsideCornerPointsArrayTrees[i].Length];
                        for (int j = 0; j <= InsideCornerPointsArrayTrees[i].Length - 1; j++)
                        {
                            if (j < InsideCornerPointsArrayTrees[i].Length - 1)
                            {
                                SidesLength[i][j] = Utils.Distances.Length2D(InsideCornerPointsArrayTrees[i][j + 1] - InsideCornerPointsArrayTrees[i][j]);
                            }
                            else
                            {
                                SidesLength[i][j] = Utils.Distances.Length2D(InsideCornerPointsArrayTrees[i][0] - InsideCornerPointsArrayTrees[i][j]);
                            }
                            LengthSum += SidesLength[i][j];
                        }
                    }
                }
                newHashKey += LengthSum;


                if (newHashKey != HashKey)
                {
                    HashKey = newHashKey;
                    Clear();

                    for (int i = 0; i <= InsideCornerPointsArrayTrees.Length - 1; i++)
                    {
                        // Polygons with fewer than three corners enclose no area and are skipped.
                        if (InsideCornerPointsArrayTrees[i] != null && InsideCornerPointsArrayTrees[i].Length > 2)
                        {
                            // Axis-aligned bounding box of the polygon in X and Y.
                            lowX = lowY = float.MaxValue;
                            highX = highY = float.MinValue;
                            for (int j = 0; j <= InsideCornerPointsArrayTrees[i].Length - 1; j++)
                            {
                                lowX = Math.Min(lowX, InsideCornerPointsArrayTrees[i][j].X);
                                highX = Math.Max(highX, InsideCornerPointsArrayTrees[i][j].X);
                                lowY = Math.Min(lowY, InsideCornerPointsArrayTrees[i][j].Y);
                                highY = Math.Max(highY, InsideCornerPointsArrayTrees[i][j].Y);

                            }
                            // Half extents of the box. max_add is half the longer side, so the
                            // spray covers a square large enough to contain the box.
                            float addx = Math.Abs(highX - lowX) * 0.5f;
                            float addy = Math.Abs(highY - lowY) * 0.5f;
                            float max_add = Math.Max(addy, addx);


                            RouteObjects.TreeCollectionData aTreeCol = new RouteObjects.TreeCollectionData();
                            // The tree count is the square's area times TreeDensity, capped at
                            // 2000. Example: a 100 by 60 box gives max_add 50, so 100 * 100 *
                            // 0.001 = 10 trees. Every polygon is sprayed with the same TreeSeed.
                            aTreeCol.ConstructTreeSprayCollection(aBlockAppearanceData.TreeDataBlock, aBlockAppearanceData.TreeSeed, (int)Math.Min(2000, max_add * max_add * 4 * aBlockAppearanceData.TreeDensity), max_add * 2, aBlockAppearanceData.TreeSprayVariationHeight, aBlockAppearanceData.TreeSprayVariationColor, aBlockAppearanceData.TreeSprayVariationWidth, aBlockAppearanceData.TreeSprayVariationClustering);

                            for (int j = 0; j <= aTreeCol.Count - 1; j++)
                            {
                                // Spray positions are treated as relative to the box centre, so
                                // this keeps trees inside the box before moving them to its centre
                                // and testing them against the polygon.
                                if (aTreeCol[j].Position.X > -addx && aTreeCol[j].Position.X < addx && aTreeCol[j].Position.Y > -addy && aTreeCol[j].Position.Y < addy)
                                {
                                    aTreeCol[j].Position.X += (lowX + highX) * 0.5f;
                                    aTreeCol[j].Position.Y += (lowY + highY) * 0.5f;
                                    bool isInside = Utils.Intersections.PointLiesInsidePolygon2D(aTreeCol[j].Position, InsideCornerPointsArrayTrees[i], true);

                                    if (isInside)
                                    {
                                        // Only the height is taken from the block intercept; X and
                                        // Y stay at the sprayed position.
                                        aTreeCol[j].Position.Z = aBlockData.GetFlatBlockInterceptAtXY(aTreeCol[j].Position.X, aTreeCol[j].Position.Y, out isInterceptOutsideBlock).Z;
                                        // The TreeData objects from the spray collection are added
                                        // themselves, not copies.
                                        Add(aTreeCol[j]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
