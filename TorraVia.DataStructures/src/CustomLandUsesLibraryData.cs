/*
 * Holds a keyed collection of user-defined land uses, each with a name, a subtype and a default
 * FloorData that carries its other properties. It offers lookup by ID, by name and by enumeration
 * position. New entries get a random unused ID from NewLandUseID and a unique name from
 * GetNewLandUseName. Save and Load write and read the collection as nested XML elements, and each
 * entry hands its floor data to FloorData.Save and Load. LoadCustomLandUsesFromFile builds a fresh
 * collection from a file, which may be gzip-compressed. It expands a compressed file to a
 * temporary file, then scans every element under the invariant culture while tracking which floor,
 * subdivision and cost collection later elements attach to.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Appraisal;
using TorraVia.DataStructures.Subdiv;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Globalization;
namespace TorraVia.DataStructures
{
    /// <summary>
    /// Entries are keyed by their own ID. Copy, Load and the file loader all add each entry under
    /// its ID, so the key and the entry's ID field stay equal as long as ID is not changed after
    /// insertion. Dictionary.Add throws on a duplicate ID.
    /// </summary>
    public class CustomLandUsesLibraryData : Dictionary<long, CustomLandUsesLibraryData.CustomLandUseData>
    {
        private static CustomLandUsesLibraryData instance = null;
        /// <summary>
        /// Shared collection, created empty on the first read of Instance and reused afterwards.
        /// Other instances can still be built directly, as LoadCustomLandUsesFromFile does.
        /// </summary>
        public static CustomLandUsesLibraryData Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CustomLandUsesLibraryData();
                }
                return instance;
            }
        }

        /// <summary>
        /// Clears the target, then adds a fresh CustomLandUseData for each source entry, filled by
        /// CustomLandUseData.Copy, so the two collections share no entry objects.
        /// </summary>
        public static void Copy(CustomLandUsesLibraryData fromCustomLandUsesLibraryData, CustomLandUsesLibraryData toCustomLandUsesLibraryData)
        {
            toCustomLandUsesLibraryData.Clear();
            foreach (CustomLandUsesLibraryData.CustomLandUseData fromCustomLandUseData in fromCustomLandUsesLibraryData.Values)
            {
                CustomLandUsesLibraryData.CustomLandUseData toCustomLandUseData = new CustomLandUsesLibraryData.CustomLandUseData();
                CustomLandUsesLibraryData.CustomLandUseData.Copy(fromCustomLandUseData, toCustomLandUseData);
                toCustomLandUsesLibraryData.Add(toCustomLandUseData.ID, toCustomLandUseData);
            }
        }

        public bool LandUseIDExists(long ID)
        {
            return this.ContainsKey(ID);            
        }


        public long NewLandUseID()
        {
            // get a ID for the new user defined land use
            Random rnd = new Random(Environment.TickCount);
            long NewID = 0;
            // Up to 101 candidates are drawn (iTry 0 through 100). The first one that is not
            // already a key is returned; otherwise the last one drawn is returned.
            for (int iTry = 0; iTry <= 100; iTry++)
            {
                // NextDouble scaled by one billion and truncated, so a candidate lies from 0 to
                // 999,999,999; for example a draw of 0.1234567891 gives 123,456,789.
                NewID = (long)(1000000000.0 * rnd.NextDouble());
                if (LandUseIDExists(NewID) == false)
                    break;
            }
            return NewID;
        }

        /// <summary>
        /// Uses the default base name with numbering, giving "Custom Land Use 1", "Custom Land Use
        /// 2" and so on.
        /// </summary>
        public string GetNewLandUseName()
        {
            return GetNewLandUseName("Custom Land Use", true);
        }

        /// <summary>
        /// Returns the first candidate that no entry's Name matches exactly (case-sensitive). With
        /// isAppendNumber false the bare BaseName is tried first, then BaseName followed by 1 to
        /// 1000; with true the bare name is skipped. Example: if "Office 1" and "Office 2" exist,
        /// ("Office", false) gives "Office" and ("Office", true) gives "Office 3". If every
        /// candidate is taken, the last one tried, BaseName plus " 1000", is returned.
        /// </summary>
        public string GetNewLandUseName(string BaseName, bool isAppendNumber)
        {
            string aName = BaseName;
            int iStart = 0;
            if (isAppendNumber == true)
            {
                iStart = 1;
                aName += " 1";
            }

            // Each candidate is checked against every entry, so the search can take up to about
            // 1001 times the entry count in comparisons.
            for (int i = iStart; i <= 1000; i++)
            {
                if (i > 0)
                {
                    aName = BaseName + " " + i.ToString();
                }
                else
                {
                    aName = BaseName;
                }

                bool FoundIt = false;
                foreach (CustomLandUseData aLandUseEntry in this.Values)
                {
                    if (aLandUseEntry.Name == aName)
                    {
                        FoundIt = true;
                        break;
                    }
                }
                if (FoundIt == false)
                {
                    return aName;
                }
            }
            return aName;
        }

        /// <summary>
        /// Returns null rather than throwing when the ID is absent.
        /// </summary>
        public CustomLandUsesLibraryData.CustomLandUseData GetLandUseFromID(long ID)
        {
            if (this.ContainsKey(ID))
            {
                return this[ID];
            }
            return null;
        }

        /// <summary>
        /// Positions count entries in the order the dictionary enumerates its keys.
        /// GetLandUseFromIndex and GetIDFromIndex walk the same order, so an index from here maps
        /// back to the same entry while the collection is unchanged; adding or removing entries can
        /// shift positions. Returns -1 when the ID is absent.
        /// </summary>
        public int GetLandUseIndexFromID(long ID)
        {
            int iIndex = -1;
            foreach (long aKey in this.Keys)
            {
                iIndex++;
                if (aKey == ID)
                {
                    return iIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Walks the keys to the zero-based position Index; a negative or too large Index returns
        /// null.
        /// </summary>
        public CustomLandUsesLibraryData.CustomLandUseData GetLandUseFromIndex(int Index)
        {
            int iIndex = -1;
            foreach (long aKey in this.Keys)
            {
                iIndex++;
                if (iIndex == Index)
                {
                    return this[aKey];
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk as GetLandUseFromIndex but returns the key, or -1 when Index is out of range.
        /// </summary>
        public long GetIDFromIndex(int Index)
        {
            int iIndex = -1;
            foreach (long aKey in this.Keys)
            {
                iIndex++;
                if (iIndex == Index)
                {
                    return aKey;
                }
            }
            return -1;
        }


        /// <summary>
        /// Linear scan that returns the first entry whose Name equals aName exactly. The collection
        /// does not itself keep names unique, so a repeated name yields whichever entry comes first
        /// in enumeration.
        /// </summary>
        public CustomLandUsesLibraryData.CustomLandUseData GetLandUseFromName(string aName)
        {
            foreach (CustomLandUseData fl in this.Values)
            {
                if (aName == fl.Name)
                {
                    return fl;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the ID is absent.
        /// </summary>
        public void DeleteID(long LandUseID)
        {
            if (this.ContainsKey(LandUseID))
            {
                this.Remove(LandUseID);
            }
        }


        /// <summary>
        /// Writes one CustomLandUsesLibraryData element that wraps one CustomLandUseData element
        /// per entry; Load and LoadCustomLandUsesFromFile read this shape back.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("CustomLandUsesLibraryData");
            // write the custom land uses
            foreach (CustomLandUseData aData in this.Values)
            {
                aData.Save(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Clears first, so afterwards the collection holds only what the reader supplies.
        /// ReadSubtree limits the loop to the current element's descendants, so the caller's reader
        /// must be positioned on the library element. Entries are added under their loaded ID, and
        /// a repeated ID throws from Add.
        /// </summary>
        public void Load(XmlReader reader)
        {
            this.Clear();
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "CustomLandUseData")
                {
                    // load the custom land use data
                    CustomLandUsesLibraryData.CustomLandUseData aData = new CustomLandUseData();
                    aData.Load(reader);
                    this.Add(aData.ID, aData);
                }
            }
        }

        /// <summary>
        /// One land use: its identity and subtype, plus a FloorData holding the remaining
        /// properties.
        /// </summary>
        public class CustomLandUseData
        {
            public enum CustomLandUseDataSubType
            {
                Residential,
                Retail,
                Business,
                Parking,
                Other
            }

            public long ID = 0;
            public string Name = "";
            /// <summary>
            /// Defaults to Other, which is also the result of every failed parse or lookup below.
            /// </summary>
            public CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType SubType = CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Other;
            /// <summary>
            /// Non-null after construction; CustomLandUseData.Copy and Load both rely on this
            /// because they fill this object in place.
            /// </summary>
            public FloorData DefaultFloorData = null;
            public bool bTag1 = false;
            /// <summary>
            /// CustomLandUseData.Copy carries this over, but Save does not write it and Load does
            /// not read it.
            /// </summary>
            public bool isReadOnly = false;

            public CustomLandUseData()
            {
                DefaultFloorData = new FloorData();
            }

            /// <summary>
            /// Any value outside the five named members falls to the default branch and is reported
            /// as Other.
            /// </summary>
            public static string CustomLandUseDataSubTypeToString(CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType t)
            {
                switch (t)
                {
                    case CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Residential: return "Residential";
                    case CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Retail: return "Retail";
                    case CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Business: return "Business";
                    case CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Parking: return "Parking";
                    case CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Other: return "Other";
                    default: return "Other";
                }
            }

            /// <summary>
            /// Lowercase fragments matched anywhere inside a description, so a short stem such as
            /// "hous" covers both house and housing.
            /// </summary>
            static string[] residentialDescriptionStrings = new string[] { "appartment", "flat", "bed", "bhk", "resi", "dwelling", "hous", "maison", "home" };
            static string[] businessDescriptionStrings = new string[] { "business", "office", "industr", "factor", "workshop" };
            static string[] retailDescriptionStrings = new string[] { "retail", "shop", "store", "market" };
            static string[] parkingDescriptionStrings = new string[] { "parking" };

            /// <summary>
            /// Classifies free text by substring matching after trimming and lowercasing. The
            /// groups are tried in a fixed order (residential, business, retail, parking) and the
            /// first hit wins. So "shop house" is Residential because "hous" is checked before
            /// "shop", and "office parking" is Business. Null, empty or whitespace-only text, or
            /// text that matches no fragment, gives Other.
            /// </summary>
            public static CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType GetLandUseDataSubTypeFromDescription(string sDescription)
            {
                if (sDescription == null || sDescription.Trim() == "")
                {
                    return CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Other;
                }
                string sLowerCase = sDescription.Trim().ToLower();
                // try residential
                for (int i = 0; i < residentialDescriptionStrings.Length; i++)
                {
                    if (sLowerCase.IndexOf(residentialDescriptionStrings[i]) >= 0)
                    {
                        // found a residential use
                        return CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Residential;
                    }
                }
                // try commercial
                for (int i = 0; i < businessDescriptionStrings.Length; i++)
                {
                    if (sLowerCase.IndexOf(businessDescriptionStrings[i]) >= 0)
                    {
                        // found a business use
                        return CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Business;
                    }
                }
                // try retail
                for (int i = 0; i < retailDescriptionStrings.Length; i++)
                {
                    if (sLowerCase.IndexOf(retailDescriptionStrings[i]) >= 0)
                    {
                        // found a retail use
                        return CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Retail;
                    }
                }
                // try parking
                for (int i = 0; i < parkingDescriptionStrings.Length; i++)
                {
                    if (sLowerCase.IndexOf(parkingDescriptionStrings[i]) >= 0)
                    {
                        // found a parking use
                        return CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Parking;
                    }
                }
                return CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Other;
            }

            /// <summary>
            /// Inverse of CustomLandUseDataSubTypeToString. It matches s exactly and
            /// case-sensitively against each member's string, so "retail" or null gives Other.
            /// </summary>
            public static CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType StringToCustomLandUseDataSubType(string s)
            {
                CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType t = CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Other;
                foreach (CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType aType in Enum.GetValues(typeof(CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType)))
                {
                    if (CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubTypeToString(aType) == s)
                    {
                        return aType;
                    }
                }
                return t;
            }

            /// <summary>
            /// Copies name, ID, subtype and isReadOnly, leaving bTag1 unchanged. Floor data is
            /// copied into the target's existing DefaultFloorData, so the target must already have
            /// one, which the constructor provides.
            /// </summary>
            public static void Copy(CustomLandUsesLibraryData.CustomLandUseData fromCustomLandUseData, CustomLandUsesLibraryData.CustomLandUseData toCustomLandUseData)
            {
                toCustomLandUseData.Name = fromCustomLandUseData.Name;
                toCustomLandUseData.ID = fromCustomLandUseData.ID;
                toCustomLandUseData.SubType = fromCustomLandUseData.SubType;
                toCustomLandUseData.isReadOnly = fromCustomLandUseData.isReadOnly;
                FloorData.CopyFloorData(fromCustomLandUseData.DefaultFloorData, toCustomLandUseData.DefaultFloorData);
            }

            /// <summary>
            /// Name, SubType (as the member name) and ID are written as attributes. Everything else
            /// goes into a nested CustomLandUseDefaultFloorData element written by FloorData.Save,
            /// which is the element name Load and the file loader look for.
            /// </summary>
            public void Save(XmlTextWriter writer)
            {
                writer.WriteStartElement("CustomLandUseData");
                writer.WriteAttributeString("Name", this.Name);
                writer.WriteAttributeString("SubType", Enum.GetName(typeof(CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType), this.SubType));
                writer.WriteAttributeString("ID", this.ID.ToString());
                // Save the default floor data
                // All other properties are stored in the FloorData
                this.DefaultFloorData.Save(writer, "CustomLandUseDefaultFloorData", false);
                writer.WriteEndElement();
            }

            /// <summary>
            /// Expects the reader on a CustomLandUseData element. Attributes are read first because
            /// they can only be read while the reader sits on the element itself; the subtree loop
            /// afterwards moves the reader into the children.
            /// </summary>
            public void Load(XmlReader reader)
            {
                // load the attributes
                try
                {
                    // Any exception in this block, such as a missing or non-numeric ID, is caught
                    // with no action. Fields assigned before the failure keep their new values and
                    // the rest keep their defaults. Name is set first, so a bad ID still leaves
                    // the name loaded.
                    this.Name = reader["Name"];
                    this.ID = long.Parse(reader["ID"]);
                    string s = reader["SubType"];
                    this.SubType = CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Other;
                    // Matches the SubType attribute against member names exactly as Save wrote
                    // them; an unknown or missing value leaves Other.
                    foreach (CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType aSubType in Enum.GetValues(typeof(CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType)))
                    {
                        if (Enum.GetName(typeof(CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType), aSubType) == s)
                        {
                            this.SubType = aSubType;
                            break;
                        }
                    }
                }
                catch
                {
                }

                // load the default floor data
                // this also contains all other properties
                reader = reader.ReadSubtree();
                while (reader.Read())
                {
                    // Only children named CustomLandUseDefaultFloorData are used; other elements
                    // in the subtree are read past and ignored.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "CustomLandUseDefaultFloorData")
                    {
                        // load the default floor data
                        this.DefaultFloorData.Load(reader, false);
                    }
                }

            }

        }

        /// <summary>
        /// Copies input to output in 4096-byte chunks until Read returns 0 at end of stream,
        /// writing only the n bytes actually read each time.
        /// </summary>
        private static void Pump(Stream input, Stream output)
        {
            byte[] bytes = new byte[4096];

            int n;
            while ((n = input.Read(bytes, 0, bytes.Length)) != 0)
            {
                output.Write(bytes, 0, n);
            }
        }

        /// <summary>
        /// Returns a new collection rather than filling Instance. When isZipped is true, FileName
        /// is read as a gzip stream and expanded to a temporary file beside it; that file is parsed
        /// and then deleted on both the success and failure paths of the try. Exceptions from
        /// parsing are rethrown after cleanup.
        /// </summary>
        public static CustomLandUsesLibraryData LoadCustomLandUsesFromFile(string FileName, bool isZipped)
        {
            CustomLandUsesLibraryData aCustomLandUsesLibraryData = new CustomLandUsesLibraryData();
            aCustomLandUsesLibraryData.Clear();
   
            XmlTextReader reader = null;
            FileStream filestream = null;

            string saveFileName = FileName;
            if (isZipped == true)
            {
                // Example: a compressed file named uses.gz expands to uses.tmp in the same folder,
                // and File.Create overwrites an existing file of that name.
                saveFileName = Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName) + ".tmp");
                Stream inFile = File.OpenRead(FileName);
                Stream outFile = File.Create(saveFileName);
                // Disposing the GZipStream also closes inFile, before the explicit Close below.
                using (GZipStream zip = new GZipStream(inFile, CompressionMode.Decompress))
                {
                    Pump(zip, outFile);
                }
                inFile.Close();
                outFile.Close();
            }

            // make sure the floating point is read as i use periods not commas !!
            CultureInfo sOldCulture = Thread.CurrentThread.CurrentCulture;
            // The thread culture is switched to invariant so FloorData and related loaders parse
            // numbers with a period as the decimal separator, whatever the user's locale.
            // sOldCulture is put back on every exit from the try.
            CultureInfo us = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = us;
            try
            {
                Thread.CurrentThread.CurrentCulture = us;

                filestream = new FileStream(saveFileName, FileMode.Open, FileAccess.Read);
                reader = new XmlTextReader(filestream);
                reader.XmlResolver = null;

                // These variables are the parser's context. Each element read updates which floor,
                // subdivision and cost collection later elements attach to, so element order in
                // the file decides where data lands.
                BlockData aBlockData = null;

                FloorData aFloorData = null;
                FloorData aEndFloorData;
                ResourceUseData aResourceUseData = null;
                SubdivData aInternalSubdivData = null;
                CostValueItemCollectionData aCostValuesCollection = null;
                CustomLandUsesLibraryData.CustomLandUseData aCustomLandUseData = null;

                // A flat scan of every element in document order. Nesting is not followed
                // explicitly; it is inferred from the context variables.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            // Floor elements belong to a block and are ignored while no block is
                            // current. A new floor resets the subdivision context and becomes the
                            // target for cost items.
                            case "FloorData":// load the floor data
                                if (aBlockData == null)
                                {
                                    continue;
                                }
                                aFloorData = new FloorData();
                                aFloorData.Load(reader, false);
                                aBlockData.Floors.Add(aFloorData);
                                aInternalSubdivData = null;
                                aCostValuesCollection = aFloorData.CostsValues;
                                break;

                            case "ResourceUseData": // Draw the resource use blocks, can be a parent (on block), floor, or internal deductions subdiv
                                if (aFloorData == null)
                                {
                                    continue;
                                }
                                // Resource data goes to the current internal subdivision's floor
                                // data when one is set, and otherwise to the current floor.
                                if (aInternalSubdivData == null)
                                {
                                    aEndFloorData = aFloorData;
                                }
                                else
                                {
                                    aEndFloorData = aInternalSubdivData.Data;
                                }
                                aResourceUseData = new ResourceUseData(ResourceUseData.ResourceUseDataType.Total);
                                aResourceUseData.Load(reader);
                                // The loaded Type selects one of four slots. Any type other than
                                // PerArea, PerPerson or PerUnit, including the Total the object
                                // starts as, goes to ResourceTotal.
                                switch (aResourceUseData.Type)
                                {
                                    case ResourceUseData.ResourceUseDataType.PerArea:
                                        aEndFloorData.ResourcePerArea = aResourceUseData;
                                        break;
                                    case ResourceUseData.ResourceUseDataType.PerPerson:
                                        aEndFloorData.ResourcePerPerson = aResourceUseData;
                                        break;
                                    case ResourceUseData.ResourceUseDataType.PerUnit:
                                        aEndFloorData.ResourcePerUnit = aResourceUseData;
                                        break;
                                    default:
                                        aEndFloorData.ResourceTotal = aResourceUseData;
                                        break;
                                }
                                break;

                            // Loads into the cost collection set most recently, by a FloorData,
                            // CustomLandUseData or CustomLandUseDefaultFloorData element; while
                            // none is set, the element is skipped.
                            case "CostValueItemCollectionData":
                                if (aCostValuesCollection == null)
                                {
                                    continue;
                                }
                                // this is for costs and values that are overiden for a floor override
                                aCostValuesCollection.Load(reader);
                                break;

                            // A library element discards the entries gathered so far, so only
                            // entries after the last such element are returned.
                            case "CustomLandUsesLibraryData":
                                aCustomLandUsesLibraryData.Clear();
                                break;

                            // The entry is added as soon as its attributes and floor data are
                            // read. A repeated ID makes Add throw, which runs the catch block's
                            // cleanup and is rethrown.
                            case "CustomLandUseData":
                                aCustomLandUseData = new CustomLandUsesLibraryData.CustomLandUseData();
                                aCustomLandUseData.Load(reader);
                                aCostValuesCollection = aCustomLandUseData.DefaultFloorData.CostsValues;
                                aCustomLandUsesLibraryData.Add(aCustomLandUseData.ID, aCustomLandUseData);
                                break;

                            // Points the context at the current entry's DefaultFloorData and loads
                            // into it, so following resource and cost elements attach to that
                            // entry's floor. The element is skipped before any entry has been
                            // seen.
                            case "CustomLandUseDefaultFloorData":// load the floor data
                                if (aCustomLandUseData == null)
                                {
                                    continue;
                                }
                                aFloorData = aCustomLandUseData.DefaultFloorData;
                                aFloorData.Load(reader, false);
                                aCostValuesCollection = aFloorData.CostsValues;
                                aEndFloorData = null;
                                aInternalSubdivData = null;
                                break;
                        }
                    }
                }

                // Success path: close the reader and file, restore the culture, then remove the
                // temporary file. Closing the stream first lets the .tmp file be deleted before
                // returning.
                if (reader != null)
                {
                    reader.Close();
                }
                reader = null;
                if (filestream != null)
                {
                    filestream.Close();
                }

                Thread.CurrentThread.CurrentCulture = sOldCulture;

                if (isZipped == true)
                {
                    if (File.Exists(saveFileName) == true)
                    {
                        File.Delete(saveFileName);
                    }
                }
            }
            catch (Exception exx)
            {
                // The failure path repeats the success cleanup, so the stream is closed, the
                // caller's culture restored and the temporary file removed before the exception
                // propagates.
                if (reader != null)
                {
                    reader.Close();
                }
                reader = null;
                if (filestream != null)
                {
                    filestream.Close();
                }
                Thread.CurrentThread.CurrentCulture = sOldCulture;

                if (isZipped == true)
                {
                    if (File.Exists(saveFileName))
                    {
                        File.Delete(saveFileName);
                    }
                }
                throw exx;
            }
            // Restores the culture once more; it already holds sOldCulture at this point, so this
            // has no further effect.
            Thread.CurrentThread.CurrentCulture = sOldCulture;
            return aCustomLandUsesLibraryData;
        }

    }
}
