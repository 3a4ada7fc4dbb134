/*
 * Represents resources tagged with a type; import and paste resources carry a full
 * MainDataStructure. URBResourceList writes them as one XML document, optionally gzip-compressed
 * through a temporary file. Loading reverses this by unzipping to the temporary file, parsing it,
 * and deleting it. Both directions switch the thread to invariant culture so numbers are written
 * and parsed the same on every locale. URBResource.Load keeps the global custom-data singletons
 * unchanged and holds the loaded file's custom data in its own fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TorraVia.DataStructures;
using System.Xml;
using System.IO.Compression;
using System.Globalization;
using System.Threading;
using TorraVia.DataStructures.Custom;
using TorraVia.Utils;

namespace TorraVia.DataStructures.URBResource
{
    public class URBResource
    {
        public enum URBResourceType { None, ImportURBFile, PasteURB, ChangeLocation, ChangeSunSky, AddCustomLandUse, AddCostValue, AddBlockToLibrary, AddRouteToLibrary }
        public URBResourceType type;
        public MainDataStructure loadedMainData;
        public CustomLandUsesLibraryData loadedCustomLandUses;
        public CustomData loadedCustomData;

        /// <summary>
        /// Display text for each type. Any value without a case, ChangeSunSky included, gives an
        /// empty string.
        /// </summary>
        public static string URBResourceTypeToString(URBResourceType t)
        {
            switch (t)
            {
                case URBResourceType.None:
                    return "None";

                case URBResourceType.ImportURBFile:
                    return "Import URB File";

                case URBResourceType.PasteURB:
                    return "Paste URB File";

                case URBResourceType.ChangeLocation:
                    return "Change Location";
                case URBResourceType.AddCustomLandUse:
                    return "Add Custom Land Use";
                case URBResourceType.AddRouteToLibrary:
                    return "Add Route To Library";
                case URBResourceType.AddCostValue:
                    return "Add Cost Value";
                case URBResourceType.AddBlockToLibrary:
                    return "Add Block to Library";

                default:
                    return "";
            }
        }
        public void Save(XmlTextWriter writer)
        {
            Save(writer, "");
        }

        /// <summary>
        /// The type is written by its enum name, which Load matches back. Main data is written only
        /// for import and paste resources that have it loaded.
        /// </summary>
        public void Save(XmlTextWriter writer, string parentFileName)
        {


            writer.WriteStartElement("URBResource");
            writer.WriteAttributeString("type", Enum.GetName(typeof(URBResourceType), type));

            if ((type == URBResourceType.ImportURBFile) || type == URBResourceType.PasteURB)
            {
                if (loadedMainData != null)
                {
                    loadedMainData.UnloadRequiredCityItemMeshesToFile(null);

                    loadedMainData.Save(writer, parentFileName);
                }
            }

            writer.WriteEndElement();

        }
        public void Load(XmlReader reader)
        {
            // An unrecognised or missing type name leaves the type as None.
            type = URBResourceType.None;
            foreach (URBResourceType URBresourcetype in Enum.GetValues(typeof(URBResourceType)))
            {
                if (Enum.GetName(typeof(URBResourceType), URBresourcetype) == reader["type"])
                    type = URBresourcetype;
            }

            // The current global custom data is backed up before parsing, because loading the main
            // data may change the shared Instance objects.
            CustomLandUsesLibraryData backupCustomLandUsesLibraryData = new CustomLandUsesLibraryData();
            loadedCustomLandUses = new CustomLandUsesLibraryData();
            CustomLandUsesLibraryData.Copy(CustomLandUsesLibraryData.Instance, backupCustomLandUsesLibraryData);

            CustomData backupCustomData = new CustomData();
            loadedCustomData = new CustomData();
            CustomData.Copy(CustomData.Instance, backupCustomData);

            XmlReader nodereader = reader.ReadSubtree();
            while (nodereader.Read())
            {
                if ((nodereader.NodeType == XmlNodeType.Element) && (nodereader.Name == "MainData"))
                {
                    loadedMainData = new MainDataStructure();
                    loadedMainData.Load(nodereader);
                }
            }

            //restore custom data - just want to make sure that it does not get changed when we load the URB
            CustomLandUsesLibraryData.Copy(CustomLandUsesLibraryData.Instance, loadedCustomLandUses);
            // The singletons' state after parsing is copied into loadedCustomLandUses first, and
            // only then is the backup restored. Reversing these two lines would lose the loaded
            // values.
            CustomLandUsesLibraryData.Copy(backupCustomLandUsesLibraryData, CustomLandUsesLibraryData.Instance);

            CustomData.Copy(CustomData.Instance, loadedCustomData);
            CustomData.Copy(backupCustomData, CustomData.Instance);

        }
    }
    public class URBResourceList : List<URBResource>
    {

        /// <summary>
        /// When zipped, the XML goes to a temporary file beside the target with a .tmp extension,
        /// which is then compressed into FileName and deleted. Example: plans/site.urb uses
        /// plans/site.tmp. Unzipped saves write FileName directly.
        /// </summary>
        public void Save(string FileName, bool isZipped)
        {
            XmlTextWriter writer = null;

            string TempFileName = FileName;
            if (isZipped)
                TempFileName = Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName) + ".tmp");



            // Invariant culture makes decimals use a period regardless of the user's regional
            // settings.
            CultureInfo oldCultureInfo = Thread.CurrentThread.CurrentCulture;
            CultureInfo newCultureInfo = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = newCultureInfo;


            try
            {
                writer = new XmlTextWriter(TempFileName, null);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument(false);

                writer.WriteComment("TorraVia URB resource file version " + System.Windows.Forms.Application.ProductVersion);
                writer.WriteComment("Created " + DateTime.Now.ToLongDateString());
                writer.WriteStartElement("URBResourceList");


                foreach (URBResource URBres in this)
                {
                    // Each resource receives the final file name, not the temporary one, as its
                    // parent file name.
                    URBres.Save(writer, FileName);
                }

                writer.WriteEndElement();

                writer.Flush();
                if (writer != null)
                    writer.Close();
            }
            catch
            {
                if (writer != null)
                    writer.Close();
                Thread.CurrentThread.CurrentCulture = oldCultureInfo;
                throw;
            }
            writer = null;

            // The culture is restored after the try/catch; when the write fails, the catch
            // restores it before rethrowing.
            Thread.CurrentThread.CurrentCulture = oldCultureInfo;

            if (isZipped)
            {
                Stream s = null;
                Stream t = null;
                try
                {
                    s = File.OpenRead(TempFileName);
                    t = File.Create(FileName);
                    // Disposing the GZipStream flushes the compressed trailer before the streams
                    // are closed.
                    using (GZipStream zipper = new GZipStream(t, CompressionMode.Compress))
                    {
                        Pump(s, zipper);
                    }

                    s.Close();
                    t.Close();

                    // The temporary file is removed only after compression succeeds. After a
                    // failure it is left on disk.
                    File.Delete(TempFileName);
                }
                catch
                {
                    if (s != null)
                        s.Close();

                    if (t != null)
                        t.Close();

                    throw;
                }
            }
        }


        /// <summary>
        /// Unzipped loads read FileName directly. Zipped loads first decompress into the same .tmp
        /// path that Save uses, and that file is deleted on both the success and the failure path.
        /// </summary>
        public void Load(string FileName, bool isZipped)
        {
            XmlTextReader reader = null;
            FileStream input = null;
            string TempFileName = FileName;

            if (isZipped)
            {
                TempFileName = Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName) + ".tmp");

                Stream s = File.OpenRead(FileName);
                Stream t = File.Create(TempFileName);
                using (GZipStream unzipper = new GZipStream(s, CompressionMode.Decompress))
                {
                    Pump(unzipper, t);
                }

                s.Close();
                t.Close();

            }

            CultureInfo oldCultureInfo = Thread.CurrentThread.CurrentCulture;
            CultureInfo newCultureInfo = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = newCultureInfo;

            try
            {
                Thread.CurrentThread.CurrentCulture = newCultureInfo;
                input = new FileStream(TempFileName, FileMode.Open, FileAccess.Read);
                reader = new XmlTextReader(input);
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched.
                reader.XmlResolver = null;
                // Existing entries are discarded before parsing, so a failed load leaves the list
                // empty or partly filled.
                this.Clear();

                Load(reader);

                if (reader != null)
                    reader.Close();
                reader = null;

                if (input != null)
                    input.Close();

                Thread.CurrentThread.CurrentCulture = oldCultureInfo;

                if (isZipped && File.Exists(TempFileName))
                    File.Delete(TempFileName);

            }
            catch (Exception e)
            {
                if (reader != null)
                    reader.Close();
                reader = null;

                if (input != null)
                    input.Close();
                Thread.CurrentThread.CurrentCulture = oldCultureInfo;

                if (isZipped && File.Exists(TempFileName))
                    File.Delete(TempFileName);

                throw e;

            }
            Thread.CurrentThread.CurrentCulture = oldCultureInfo;
        }
        /// <summary>
        /// Scans the whole document. Each URBResource element is parsed through its own subtree
        /// reader and then appended.
        /// </summary>
        public void Load(XmlTextReader reader)
        {
            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "URBResource"))
                {
                    URBResource aURBresource = new URBResource();
                    aURBresource.Load(reader);
                    Add(aURBresource);
                }
            }
        }


        /// <summary>
        /// Copies the input to the output in 4096-byte chunks until Read returns 0.
        /// </summary>
        private static void Pump(Stream input, Stream output)
        {
            byte[] buffer = new byte[4096];
            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) != 0)
            {
                output.Write(buffer, 0, bytesRead);
            }

        }

    }
}
