/*
 * Typed list of unit systems with lookup and removal by name or reference, used by UnitService for
 * both built-in and custom systems. Save writes every system to an XML file. Load rebuilds the
 * list from such a file, turning each stored system into a copy of a parent system with some unit
 * names replaced. Both switch the thread to the invariant culture while they run and restore the
 * previous culture afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace TorraVia.Units
{
	public class UnitSystemCollection:CollectionBase
	{
		public void Add(UnitSystem unitsystem)
		{
			List.Add(unitsystem);
		}

		/// <summary>
		/// Looks the system up by name, then removes that same instance by reference.
		/// </summary>
		public void Delete(string UnitSystemName)
		{
			Delete(GetUnitSystem(UnitSystemName));
		}
		public void Delete(UnitSystem u)
		{
			for (int i=0;i<=Count-1;i++)
			{
				if (this[i]==u)
				{
					List.Remove(u);
					return;
				}
			}
		}
		#region CollectionBase Wrappers
		
		public UnitSystem this[int index]
		{
			get {return (UnitSystem) List[index];}
			set {List[index]=value;}
		}
		public UnitSystem GetUnitSystem(string name)
		{
			foreach (UnitSystem u in this)
			{
				if (u.Name ==name )
				{
					return u;
				}
			}
			return null;
		}

		/// <summary>
		/// Compares by reference and returns -1 when the instance is not in the list.
		/// </summary>
		public int GetUnitSystemIndex(UnitSystem u)
		{
			for(int i = 0 ; i <=Count-1;i++)
			{
				if (this[i]==u) return i;
			}
			return -1;
		}

		/// <summary>
		/// Writes an XML declaration, two header comments and one UnitSystemCollection element
		/// holding every system. If writing throws, the writer is closed and the exception does not
		/// reach the caller, so the file may end up incomplete.
		/// </summary>
		public void Save(string FileName)
		{
			XmlTextWriter writer = null;
            System.Globalization.CultureInfo saveCI = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Globalization.CultureInfo aCI = System.Globalization.CultureInfo.InvariantCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = aCI;
			
			try 
			{
				writer = new XmlTextWriter(FileName,null);
				writer.Formatting=Formatting.Indented;
				writer.WriteStartDocument(false);
				writer.WriteComment("StreetscapePro custom unit systems version " + System.Windows.Forms.Application.ProductVersion);  
				writer.WriteComment("Created " + System.DateTime.Now.ToLongDateString()); 

				
				writer.WriteStartElement("UnitSystemCollection");
						
				foreach (UnitSystem u in this)
				{
					u.Save(writer);
				}
				writer.WriteEndElement();
				if (writer != null) writer.Close();
			}
			catch 
			{
				if (writer != null) writer.Close();
			}
            writer = null;
			System.Threading.Thread.CurrentThread.CurrentCulture = saveCI;
			
		} 
		/// <summary>
		/// Clears the list first. Each UnitSystem element starts as a full copy of
		/// ParentUnitSystem, and each following UnitMapping element only replaces the unit name of
		/// a measurement that copy already maps. For example, a file mapping Length to "ft" changes
		/// only Length, and a mapping for a measurement the parent lacks is ignored.
		/// </summary>
		public void Load(string FileName, UnitSystem ParentUnitSystem)
		{
			XmlTextReader reader = null;
			UnitSystem aUnitSystem = null;
			string s;
			FileStream stream = null;
			Clear();
			System.Globalization.CultureInfo saveCI = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Globalization.CultureInfo aCI = System.Globalization.CultureInfo.InvariantCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = aCI;
			
			try
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = aCI;
				stream = new FileStream(FileName,FileMode.Open,FileAccess.Read);
				reader = new XmlTextReader(stream);
				// With no resolver, external references in the file are not fetched.
				reader.XmlResolver = null;

				while (reader.Read())
				{
					if (reader.NodeType==XmlNodeType.Element)
					{
						switch(reader.Name)
						{
							case "UnitSystem":
							{
								try
								{
									s = reader["Name"];
								}
								catch
								{
									s="";
								}
								aUnitSystem = new UnitSystem(s);
								// Copying before any mapping is read means a measurement the file
								// leaves out keeps the parent's unit.
								UnitSystem.Copy(ParentUnitSystem,aUnitSystem);
								Add(aUnitSystem);
								break;
							}
							case "UnitMapping":
							{
								if (aUnitSystem !=null && aUnitSystem.GetUnitMapping(reader["MeasurementName"])!=null )
								{
									aUnitSystem.GetUnitMapping(reader["MeasurementName"]).UnitName = reader["UnitName"];
								}
								break;
								
							}
							default:
							{
								break;
							}

						}
					}
					
				}
			}
			catch
			{
			}
			finally
			{
				// Runs even when reading failed. In that case the systems parsed so far stay in
				// the list, and the culture and file handles are restored or closed.
				if (reader != null) reader.Close();
				reader=null;
				System.Threading.Thread.CurrentThread.CurrentCulture = saveCI;
				if (stream != null) stream.Close();
			}

		}
		#endregion
	}
}
