/*
 * Keeps one shared catalogue of tree types, created on first use through Instance, that combines
 * types from an XML resource in the assembly with types loaded from user files. Embedded types are
 * marked isEmbedded; RemoveTreeData never removes them and SaveUserTreeTypes never writes them, so
 * only user types go through files. Each load or save switches the thread to the invariant culture
 * so numbers written by TreeData read back the same on any machine, then restores the previous
 * culture. The two user-file methods also restore it when reading or writing fails.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

namespace TorraVia.DataStructures.RouteObjects
{
	/// <summary>
	/// This class loads/saves a database of tree types.
	/// </summary>
	public class TreeTypesDatabase
	{
		public TreeCollectionData TreeTypes;
		private const string TYPE_CATALOG="TorraVia.DataStructures.RouteObjects.TreeTypeCatalog.xml";
		
		private static TreeTypesDatabase instance;
		public TreeTypesDatabase()
		{
			TreeTypes = new TreeCollectionData();
			LoadEmbeddedTreeTypes();
		}
		/// <summary>
		/// The first access constructs the database, which loads the embedded catalogue.
		/// </summary>
		public static TreeTypesDatabase Instance
		{
			get
			{
				if(instance == null)
				{
					instance = new TreeTypesDatabase();
				}
				return instance;
			}
		}
		
		public bool EmbeddedTreeTypeExists(string Type)
		{
			for (int i = 0; i<=TreeTypes.Count-1; i++)
			{
				if ((TreeTypes[i].isEmbedded)&&(TreeTypes[i].Type==Type))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the first match in list order, so embedded types loaded by the constructor take
		/// precedence over later user types with the same Type.
		/// </summary>
		public TreeData TreeDataFromType(string Type)
		{
			for (int i = 0; i<=TreeTypes.Count-1; i++)
			{
				if (TreeTypes[i].Type==Type)
				{
					return(TreeTypes[i]);
				}
			}
			return null;
		}

		/// <summary>
		/// Removes only the first non-embedded tree with that Type; an embedded type with the same
		/// name is kept.
		/// </summary>
		public void RemoveTreeData(string Type)
		{
			for (int i = 0; i<=TreeTypes.Count-1; i++)
			{
				if ((!TreeTypes[i].isEmbedded)&&(TreeTypes[i].Type==Type))
				{
					TreeTypes.RemoveTree(TreeTypes[i]);
					return;
				}
			}
		}

		public void LoadEmbeddedTreeTypes()
		{			
			TreeData LoadTree = null;
			CultureInfo currCulture = Thread.CurrentThread.CurrentCulture;
			CultureInfo ci;			
			ci = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = ci;
			
			XmlTextReader oReader = new XmlTextReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(TYPE_CATALOG));
			while(oReader.Read()) 
			{
				// Only TreeData elements are taken, whatever elements wrap them.
				if (oReader.NodeType == XmlNodeType.Element && oReader.Name=="TreeData")
				{
					LoadTree = new TreeData();
					LoadTree.Load(oReader);	
					// Set after Load because TreeData.Load doesn't read this flag.
					LoadTree.isEmbedded = true;
					TreeTypes.Add(LoadTree);					
				}
			}	
			Thread.CurrentThread.CurrentCulture = currCulture;
		}

		/// <summary>
		/// Errors while opening or parsing are swallowed. Trees read before the failure stay in
		/// TreeTypes, and the rest of the file is skipped.
		/// </summary>
		public void LoadUserTreeTypes(string FileName)
		{
			FileStream oStream = null;
			XmlTextReader oReader = null;
			TreeData LoadTree = null;
			CultureInfo currCulture = Thread.CurrentThread.CurrentCulture;
			CultureInfo ci;			
			ci = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = ci;
			
			try
			{
				oStream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
				oReader = new XmlTextReader(oStream);
				// With a null resolver the reader doesn't fetch external DTDs or entities named in
				// the file.
				oReader.XmlResolver = null;
			
				while(oReader.Read()) 
				{
					if (oReader.NodeType == XmlNodeType.Element && oReader.Name=="TreeData")
					{		
						LoadTree = new TreeData();		
						LoadTree.Load(oReader);
						LoadTree.isEmbedded = false;
						TreeTypes.Add(LoadTree);						
					}
				}	
				
				if (oReader !=null) oReader.Close();
				oReader = null;
				if (oStream != null) oStream.Close();							
			}
			catch
			{				
				if (oReader !=null) oReader.Close();
				oReader = null;
				if (oStream != null) oStream.Close();				
			}
			Thread.CurrentThread.CurrentCulture = currCulture;
		}

		/// <summary>
		/// Writes only user types, because embedded types come from the assembly resource. An
		/// existing file is overwritten, and failures are passed on to the caller.
		/// </summary>
		public void SaveUserTreeTypes(string FileName)
		{
			XmlTextWriter writer = null;
			CultureInfo currCulture = Thread.CurrentThread.CurrentCulture;
			CultureInfo ci;			
			ci = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = ci;
			try
			{	
				// A null encoding makes XmlTextWriter write UTF-8 and omit the encoding attribute
				// from the declaration.
				writer = new XmlTextWriter(FileName,null);
				writer.Formatting = Formatting.Indented;				
				// Passing false writes standalone="no" in the XML declaration.
				writer.WriteStartDocument(false);
				writer.WriteComment("TorraVia Tree Types Database version " + Application.ProductVersion);
				writer.WriteComment("Created " + System.DateTime.Now.ToLongDateString());
				writer.WriteStartElement("TreeTypesDatabase");				
				for (int i = 0; i <= TreeTypes.Count-1; i++)
				{
					if (!TreeTypes[i].isEmbedded)
					{
						TreeTypes[i].Save(writer);
					}
				}
				writer.WriteEndElement();
				if (writer != null) writer.Close();
			}
			catch
			{
				if (writer != null) writer.Close();
				Thread.CurrentThread.CurrentCulture = currCulture;
				throw;
			}
			writer = null;
			Thread.CurrentThread.CurrentCulture = currCulture;
		}

	}
}
