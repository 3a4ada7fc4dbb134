/*
 * Keeps an ordered list of CityObjectMeshData and finds meshes by ID or by name. GetIndexFromID
 * uses a sorted copy of the IDs, paired with list positions, and rebuilds it lazily when the count
 * changes or a lookup misses. The other lookups scan the list in order. Meshes are read and
 * written either as a whole file, with the thread culture set to invariant during the operation,
 * or as an element inside a larger XML document. When saving inside a larger document, Save can
 * keep only meshes that city items, general objects or blocks reference as non-embedded.
 */
using System;
using System.Collections.Generic;

using System.Collections;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using SharpDX;

namespace TorraVia.DataStructures.RouteObjects {
    public class CityObjectMeshCollectionData : CollectionBase {
        #region CityObjectMeshData Collection Fast Lookup
        /// <summary>
        /// HashKeys holds IDs sorted ascending, HashIndices holds the list position of each key,
        /// and NKeys is the Count at the last rebuild.
        /// </summary>
        private long[] HashKeys;
        private int[] HashIndices;
        private int NKeys = 0;
        #endregion       

        #region CityObject Mesh collection functions
        /// <summary>
        /// The target is cleared first. Each source mesh is then copied into a new
        /// CityObjectMeshData, so the target keeps none of the source's instances.
        /// </summary>
        public static void Copy(CityObjectMeshCollectionData fromCityObjectMeshCollectionData, CityObjectMeshCollectionData toCityObjectMeshCollectionData) {
            CityObjectMeshData newCityObjectMeshData;
            toCityObjectMeshCollectionData.Clear();
            for (int i = 0; i <= fromCityObjectMeshCollectionData.Count - 1; i++) {
                newCityObjectMeshData = new CityObjectMeshData();
                CityObjectMeshData.Copy(fromCityObjectMeshCollectionData[i], newCityObjectMeshData);
                toCityObjectMeshCollectionData.Add(newCityObjectMeshData);
            }
        }
        /// <summary>
        /// The lookup arrays are not touched here. GetIndexFromID sees that Count and NKeys differ
        /// and rebuilds them.
        /// </summary>
        public void Add(CityObjectMeshData aCityObjectMesh) {
            List.Add(aCityObjectMesh);
        }
        public CityObjectMeshData this[int i] {
            get { return (CityObjectMeshData)List[i]; }
            set { List[i] = value; }
        }
        /// <summary>
        /// Matches by reference and removes only the first occurrence. An item that is not found
        /// leaves the list unchanged.
        /// </summary>
        public void DeleteMesh(CityObjectMeshData aCOM) {
            for (int i = 0; i <= this.Count - 1; i++) {
                if (this[i] == aCOM) { this.RemoveAt(i); return; }
            }
        }
        #endregion
        #region City object mesh open functions or funcdtions that require opening files 
        /// <summary>
        /// Write errors are shown in a message box and not rethrown. The previous culture is
        /// restored on both the success and the error path.
        /// </summary>
        public void Save(string FileName) {

            XmlTextWriter writer = null;

            //must save files in a culture-invariant way to allow sharing across the world.    
            CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
            CultureInfo culture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = culture;

            try {
                writer = new XmlTextWriter(FileName, null);
                //start writing events
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument(false);
                // The header comments hold the application's product version and the current date.
                writer.WriteComment("TorraVia city object mesh file version " + Application.ProductVersion);
                writer.WriteComment("Created " + System.DateTime.Now.ToLongDateString());
                // store data in document              
                Save(writer);
                //finish writing
                if (writer != null) writer.Close();

            } catch (Exception Message) {
                MessageBox.Show("Error saving city item mesh data. \r\nPossile reason:\r\n" + Message.Message,
                    "TorraVia - problem saving mesh data", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                if (writer != null) writer.Close();
            }
            writer = null;

            Thread.CurrentThread.CurrentCulture = prevCulture;
        }
        /// <summary>
        /// Reads every CityObjectMeshData element in the file, at any depth. On an error the reader
        /// and stream are closed and the culture restored before the exception is rethrown.
        /// </summary>
        public void Load(string FileName) {

            //must read files in a culture-invariant way to allow sharing across the world.    
            CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
            CultureInfo culture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = culture;

            CityObjectMeshData newCityObjectMesh = null;

            XmlTextReader reader = null;
            System.IO.FileStream stream = null;

            try {
                //must read culture-invariant way to allow sharing across the world.    
                Thread.CurrentThread.CurrentCulture = culture;

                stream = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                reader = new XmlTextReader(stream);
                // With no resolver, the reader does not fetch external resources such as DTDs that
                // the file refers to.
                reader.XmlResolver = null;

                // Clearing happens only after the file has opened, so a missing file leaves the
                // current meshes in place.
                this.Clear();

                // Parse the file and load each of the mesh nodes.                
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "CityObjectMeshData") {
                        newCityObjectMesh = new CityObjectMeshData();
                        newCityObjectMesh.Load(reader);
                        this.Add(newCityObjectMesh);
                    }


                }
                //reader nullification has to be inside try because of error trace               
                if (reader != null) reader.Close();
                reader = null;
                if (stream != null) stream.Close();
                Thread.CurrentThread.CurrentCulture = prevCulture;

            } catch (Exception Message) {
                if (reader != null) reader.Close();
                reader = null;
                if (stream != null) stream.Close();
                Thread.CurrentThread.CurrentCulture = prevCulture;
                throw Message;
            }

        }
        #endregion
        /// <summary>
        /// Linear search. The first mesh with the ID wins, and null means none.
        /// </summary>
        public CityObjectMeshData GetCityObjectMeshDataFromID(long ID) {
            foreach (CityObjectMeshData mesh in this) {
                if (ID == mesh.ID) return mesh;
            }
            return null;
        }
        public bool CityObjectMeshDataIDExists(long ID) {
            foreach (CityObjectMeshData mesh in this) {
                if (ID == mesh.ID) return true;
            }
            return false;
        }
        /// <summary>
        /// Draws IDs in [0, 1e9) until one is unused, trying up to 101 times. If every draw
        /// collides, the last drawn value is returned anyway.
        /// </summary>
        public long NewCityObjectMeshDataID() {
            Random R = new Random(Environment.TickCount);
            long ID = 0;
            for (int i = 0; i <= 100; i++) {
                ID = (long)(R.NextDouble() * 1E9);
                if (!CityObjectMeshDataIDExists(ID)) break;
            }
            return ID;
        }
        public CityObjectMeshData GetCityObjectMeshDataFromName(String aName) {
            foreach (CityObjectMeshData mesh in this) {
                if (aName == mesh.Name) return mesh;
            }
            return null;
        }
        /// <summary>
        /// Unlike GetCityObjectMeshDataFromName, this comparison ignores case and surrounding
        /// spaces. A null name always gives -1.
        /// </summary>
        public long GetCityObjectMeshIDFromName(String aName) {
            foreach (CityObjectMeshData mesh in this) {
                if (aName != null && aName.Trim().ToLower() == mesh.Name.Trim().ToLower()) return mesh.ID;
            }
            return -1;
        }
        /// <summary>
        /// A count change triggers a rebuild before searching. A found key is then checked against
        /// the list item it points to, which catches meshes that were replaced or reordered without
        /// the count changing. On a mismatch or a miss, the arrays are rebuilt once and searched
        /// again. Returns -1 for an empty list or an unknown ID.
        /// </summary>
        public int GetIndexFromID(long ID) {
            
            if (this.Count != this.NKeys) UpdateHashArray();
            if (HashKeys != null) {
                int index = Array.BinarySearch(HashKeys, ID);
                if (index >= 0 && this[HashIndices[index]].ID == ID) return HashIndices[index];
                UpdateHashArray();
                index = Array.BinarySearch(HashKeys, ID);
                if (index >= 0) return HashIndices[index];
                return -1;
            }
            return -1;
        }
        /// <summary>
        /// Returns the ID of the first mesh that CityObjectMeshData.GetCityObjectMeshDataEqual
        /// reports as equal, or -1 if there is none.
        /// </summary>
        public long GetEqualMeshID(CityObjectMeshData aCityObjectMeshData) {
            int i;
            for (i = 0; i <= this.Count - 1; i++) {
                if (CityObjectMeshData.GetCityObjectMeshDataEqual(aCityObjectMeshData, this[i])) return this[i].ID;
            }
            return -1;
        }
        /// <summary>
        /// New arrays are allocated only when the list has grown since the last rebuild. After
        /// shrinking, the old, longer arrays are reused, and slots beyond Count get a fixed filler
        /// key. Keys and positions are sorted together so that each key keeps its position.
        /// </summary>
        public void UpdateHashArray() {
            lock (this) {
                if (Count == 0) {
                    NKeys = 0;
                    HashKeys = null;
                    return;
                }
                if (NKeys < Count) {
                    HashKeys = new Int64[Count];
                    HashIndices = new Int32[Count];
                }

                for (int i = 0; i <= Count - 1; i++) {
                    HashKeys[i] = this[i].ID;
                    HashIndices[i] = i;
                }

                for (int i = Count; i <= HashKeys.Length - 1; i++) {
                    HashKeys[i] = -2414;
                }

                NKeys = Count;
                Array.Sort(HashKeys, HashIndices);
            }
        }
        #region City object mesh save and load fucntions
        public void Save(XmlTextWriter writer) {
            Save(writer, null, null, null);
        }

        /// <summary>
        /// The block check only considers Mixed and OpenSpace blocks that have both mesh arrays.
        /// Their ID and embedded-flag entries are compared pairwise, up to the shorter array's
        /// length.
        /// </summary>
        public void Save(XmlTextWriter writer, CityItemCollectionData cityItems, GeneralObjects.GeneralObjectCollectionData generalObjects, Blocks.BlockCollectionData blocks) {

            writer.WriteStartElement("CityObjectMeshCollectionData");

            for (int i = 0; i < this.Count; i++) {
                //only save the mesh if it is used
                bool isSave = false;
                // Without all three usage lists, every mesh is saved. Otherwise a mesh is saved
                // only when some city item, general object or block refers to it with the embedding
                // flag false.
                if ((cityItems == null) || (generalObjects == null) || (blocks == null)) {
                    isSave = true;
                }
                else {
                    foreach (CityItemData item in cityItems) {
                        if (item.MeshID == this[i].ID && !item.isMeshEmbedded) {
                            isSave = true;
                            break;
                        }
                    }

                    foreach (GeneralObjects.GeneralObjectData item in generalObjects) {
                        if (!item.isMeshEmbedded && !item.isAppearanceDefault && item.MeshID == this[i].ID) {
                            isSave = true;
                            break;
                        }
                    }

                    foreach (Blocks.BlockData item in blocks) {
                        if (item.BlockAppearance.ModelMeshID != null && item.BlockAppearance.isModelMeshEmbedded != null) {
                            if (item.Type == Blocks.BlockData.BlockTypes.Mixed || item.Type == Blocks.BlockData.BlockTypes.OpenSpace) {
                                for (int j = 0; j < Math.Min(item.BlockAppearance.ModelMeshID.Length, item.BlockAppearance.isModelMeshEmbedded.Length); j++) {
                                    if (item.BlockAppearance.ModelMeshID[j] == this[i].ID && !item.BlockAppearance.isModelMeshEmbedded[j]) {
                                        isSave = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                if (isSave) {
                    this[i].Save(writer);
                }
            }

            writer.WriteEndElement();
        }
        public void Load(XmlTextReader reader) {
            LoadWithReader(reader);
        }
        public void Load(XmlReader reader) {
            LoadWithReader(reader);
        }
        /// <summary>
        /// Both Load overloads end up here. The collection is cleared, then every
        /// CityObjectMeshData element under the reader's current node is loaded in document order.
        /// </summary>
        private void LoadWithReader(XmlReader reader) {

            this.Clear();
            reader = reader.ReadSubtree();
            // Parse the subtree and load each of the mesh nodes.                
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "CityObjectMeshData") {
                    CityObjectMeshData newCityObjectMesh = new CityObjectMeshData();
                    newCityObjectMesh.Load(reader);
                    this.Add(newCityObjectMesh);
                }
            }
        }
        #endregion
    }
}
