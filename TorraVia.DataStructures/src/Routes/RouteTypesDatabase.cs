using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;

namespace TorraVia.DataStructures.Routes
{
	/// <summary>
	/// This object stores and manages all data relating to route types (carriageways, pedestrian ways, etc)
	/// </summary>
    public class RouteTypesDatabase
	{
        /// <summary>
        /// Created on first access to Instance, and construction reads the embedded catalogue. The
        /// constructor is public, so separate instances with their own collections can also exist.
        /// </summary>
        private static RouteTypesDatabase instance = null;
        /// <summary>
        /// Must equal the manifest resource name of the embedded XML, or GetManifestResourceStream
        /// returns null and creating the reader throws.
        /// </summary>
        private const string TYPE_CATALOG = "TorraVia.DataStructures.Routes.RouteTypeCatalog.xml";

        public static RouteTypesDatabase Instance
        {
            get
            {
                if (instance == null)
                    instance = new RouteTypesDatabase();

                return instance;
            }
        }

        //Actual route types collection
        public RouteCollectionData RouteTypes;

        public RouteTypesDatabase()
        {
            RouteTypes = new RouteCollectionData();
            LoadEmbeddedRouteTypes();
        }

        /*
         * MAIN DATA ACCESS METHODS
         * */

        /// <summary>
        /// Determine if a specific built in route type exists from the xml file
        /// </summary>
        public bool EmbeddedRouteTypeExists(string Type)
        {
            for (int i = 0; i <= RouteTypes.Count -1; i++)
            {
                // Only built-in types count. A user type with the same name returns false.
                if (RouteTypes[i].isEmbedded && RouteTypes[i].Type == Type)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Return the RouteData structure corresponding to a description (string).  Returns null if not found
        /// </summary>
        public RouteData RouteDataFromType(string Type)
        {
            for (int i = 0; i <= RouteTypes.Count - 1; i++)
            {
                // Returns the first match of either origin, so collection order decides which wins
                // when names repeat.
                if (RouteTypes[i].Type == Type)
                    return RouteTypes[i];
            }
            return null;
        }

        /// <summary>
        /// Remove a specific user-defined route from the database by type
        /// </summary>
        public void RemoveRouteData(string Type)
        {
            for (int i = 0; i <= RouteTypes.Count - 1; i++)
            {
                // Built-in types are never removed. Only the first matching user type goes, and
                // returning at once keeps the loop from indexing the changed collection.
                if (!RouteTypes[i].isEmbedded && RouteTypes[i].Type == Type)
                {
                    RouteTypes.RemoveRoute(RouteTypes[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Parse the embedded binary resource containing the built in route types.  Called in constructor.
        /// Tempoarily sets thread to Invariant culture to ensure that our constant decimal place formatting is consistent
        /// </summary>
        public void LoadEmbeddedRouteTypes()
        {
            RouteData v_rtRoute = null;
            RouteSectionData v_rtCurrSection = null;


            //this is a VERY BAD way to handle decimal formats in the XML strings
            System.Globalization.CultureInfo field_OldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // RouteSectionData.Load parses with the current culture. Switching to InvariantCulture
            // for the whole read makes '.' the decimal separator whatever the user's settings.
            System.Globalization.CultureInfo field_NewCulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = field_NewCulture;
            

            Assembly field_Assembly = Assembly.GetExecutingAssembly();
            Stream field_Stream = field_Assembly.GetManifestResourceStream(TYPE_CATALOG);


            XmlTextReader field_Reader = new XmlTextReader(field_Stream);
            // Elements are read in document order. Each RouteSectionData joins the most recent
            // RouteData, and sections before any RouteData are ignored.
            while (field_Reader.Read())
            {
                if (field_Reader.NodeType == XmlNodeType.Element)
                {
                    if (field_Reader.Name == "RouteData")
                    {
                        v_rtRoute = new RouteData();
                        v_rtRoute.Load(field_Reader);
                        // Set after Load, so these types count as built-in whatever the file says.
                        v_rtRoute.isEmbedded = true;

                        // A clashing ID is replaced with a new one to keep IDs distinct within the
                        // collection.
                        if (RouteTypes.GetRouteFromID(v_rtRoute.ID) != null)
                            v_rtRoute.ID = RouteTypes.NewRouteID();
                        RouteTypes.Add(v_rtRoute);
                    }
                    else if (field_Reader.Name == "RouteSectionData" && v_rtRoute != null)
                    {
                        v_rtCurrSection = new RouteSectionData();
                        v_rtCurrSection.Load(field_Reader);
                        v_rtRoute.Add(v_rtCurrSection);
                    }
                }
            }
            //change back to users culture
            System.Threading.Thread.CurrentThread.CurrentCulture = field_OldCulture;
		}

        public void LoadUserRouteTypes(string FileName)
        {
            FileStream field_FileStream = null;
            XmlTextReader field_Reader = null;
            RouteData v_rtRoute = null;
            RouteSectionData v_rtCurrSection = null;

            //this is a VERY BAD way to handle decimal formats in the XML strings
            System.Globalization.CultureInfo field_OldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Globalization.CultureInfo field_NewCulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = field_NewCulture;
            try
            {
                field_FileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                field_Reader = new XmlTextReader(field_FileStream);
                // No resolver, so external DTDs or entities named in the file are not fetched.
                field_Reader.XmlResolver = null;

                while (field_Reader.Read())
                {
                    if (field_Reader.NodeType == XmlNodeType.Element)
                    {
                        if (field_Reader.Name == "RouteData")
                        {
                            v_rtRoute = new RouteData();
                            v_rtRoute.Load(field_Reader);
                            v_rtRoute.isEmbedded = false;

                            if (RouteTypes.GetRouteFromID(v_rtRoute.ID) != null)
                                v_rtRoute.ID = RouteTypes.NewRouteID();
                            RouteTypes.Add(v_rtRoute);
                        }
                        else if (field_Reader.Name == "RouteSectionData" && v_rtRoute != null)
                        {
                            v_rtCurrSection = new RouteSectionData();
                            v_rtCurrSection.Load(field_Reader);
                            v_rtRoute.Add(v_rtCurrSection);
                        }
                    }
                }

                if (field_Reader != null) field_Reader.Close();
                field_Reader = null;
                if (field_FileStream != null) field_FileStream.Close();
            }
            catch
            {
                // Any error is swallowed after closing the reader and stream. Routes read before
                // the failure stay in the collection.
                if (field_Reader != null) field_Reader.Close();
                field_Reader = null;
                if (field_FileStream != null) field_FileStream.Close();
            }
            //change back to users culture
            System.Threading.Thread.CurrentThread.CurrentCulture = field_OldCulture;
        }


		/// <summary>
		/// Save the user defined route types to a file (not performed for the embedded resource).
		/// A user-defined database must have been loaded first
		/// </summary>
        public void SaveUserRouteTypes(string FileName)
		{
            XmlTextWriter field_Writer = null;

            //this is a VERY BAD way to handle decimal formats in the XML strings
            System.Globalization.CultureInfo field_OldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Globalization.CultureInfo field_NewCulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = field_NewCulture;
            try
            {
                // A null encoding makes XmlTextWriter write UTF-8.
                field_Writer = new XmlTextWriter(FileName, null);
                field_Writer.Formatting = Formatting.Indented;
                field_Writer.WriteStartDocument(false);
                field_Writer.WriteComment("TorraVia Route Types Database version " + Application.ProductVersion);
                field_Writer.WriteComment("Created " + DateTime.Now.ToLongDateString());
                field_Writer.WriteStartElement("RouteTypesDatabase");

                for (int i = 0; i <= RouteTypes.Count - 1; i++)
                {
                    // Built-in types are skipped, since the constructor reloads them from the
                    // embedded resource.
                    if (!RouteTypes[i].isEmbedded)
                    {
                        RouteTypes[i].Save(field_Writer);
                    }
                }

                field_Writer.WriteEndElement();

                if (field_Writer != null) field_Writer.Close();
            }
            catch
            {
                // Errors are passed on to the caller after the writer is closed. Whatever was written
                // before the failure stays in the file.
                if (field_Writer != null) field_Writer.Close();
                System.Threading.Thread.CurrentThread.CurrentCulture = field_OldCulture;
                throw;
            }
            field_Writer = null;
            //change back to users culture
            System.Threading.Thread.CurrentThread.CurrentCulture = field_OldCulture;
		}
    }
}
