/*
 * Describes one tree: its position, canopy and trunk sizes and colours, name, type, IDs and
 * cost/value items, with XML save and load. Copy duplicates all of these into another instance.
 * CopyStats moves only the shape, colours, type and embedded flag, which SetTreeType uses to apply
 * a type from TreeTypesDatabase.Instance without touching position or identity. Load falls back to
 * defaults for missing attributes, except for ID.
 */
using System;
using System.Drawing;
using SharpDX;
using Color = System.Drawing.Color;
using System.Xml;
using TorraVia.Utils;
using TorraVia.DataStructures.Appraisal;

namespace TorraVia.DataStructures.RouteObjects
{
	public class TreeData
	{
		public Vector3 Position;
		/// <summary>
		/// Copy carries this field over, but Save doesn't write it.
		/// </summary>
		public Vector3 OriginalPosition;
		public float Height = 18;
		public float Width = 9;
		public bool isHighlighted;
		public Color Color = Color.LawnGreen; 
		/// <summary>
		/// Palette positions filled in by TreeCollectionData.SetColorArray.
		/// </summary>
		public int iColorIndexCanopy;
		public int iColorIndexTrunk;
		public float TrunkHeight = 5;
		public float TrunkWidth = 1.2f;
		public Color TrunkColor = Color.BurlyWood; 
		public String Name = "";
		public String Type = "";
		public long ID;
		public long GroupID = -1;	
		public long PhaseID = -1;
		public bool isEmbedded;

		public CostValueItemCollectionData CostsValues;
		public CostValueItemCollectionData DefaultCostsValues;

		public TreeData()
		{
			CostsValues = new CostValueItemCollectionData();
			DefaultCostsValues = new CostValueItemCollectionData();
		}

		public static void Copy(TreeData fromTree, TreeData toTree)
		{
			toTree.Position = fromTree.Position;		
			toTree.OriginalPosition = fromTree.OriginalPosition;
			toTree.Height = fromTree.Height;
			toTree.Width = fromTree.Width;
			toTree.Color = fromTree.Color;
			toTree.TrunkHeight = fromTree.TrunkHeight;
			toTree.TrunkWidth = fromTree.TrunkWidth;
			toTree.TrunkColor = fromTree.TrunkColor;
			toTree.ID = fromTree.ID;
			toTree.Name = fromTree.Name;
			toTree.Type = fromTree.Type;
			toTree.GroupID = fromTree.GroupID;
			toTree.PhaseID = fromTree.PhaseID;
			toTree.isEmbedded = fromTree.isEmbedded;
			// CostsValues is copied into the target's existing collection. DefaultCostsValues,
			// isHighlighted and the colour indices aren't copied.
			CostValueItemCollectionData.Copy(fromTree.CostsValues, toTree.CostsValues);
		}

		public static void CopyStats(TreeData fromTree, TreeData toTree)
		{
			toTree.Height = fromTree.Height;
			toTree.Width = fromTree.Width;
			toTree.Color = fromTree.Color;
			toTree.TrunkHeight = fromTree.TrunkHeight;
			toTree.TrunkWidth = fromTree.TrunkWidth;
			toTree.TrunkColor = fromTree.TrunkColor;
			toTree.Type = fromTree.Type;
			toTree.isEmbedded = fromTree.isEmbedded;
		}

		/// <summary>
		/// Rotates the X axis by NorthAzimuth degrees, converted to radians, in the XY plane, sets
		/// Z to 1, and returns Position plus 100 times that vector. Example: if the rotation leaves
		/// (1,0,0) unchanged, the result is Position + (100, 0, 100).
		/// </summary>
		public Vector3 GetDefaultViewPoint(float NorthAzimuth)
		{			
			Vector3 ViewPosition = Position;
			Vector3 ViewDirection = Utils.Vectors.RotateVectorXY(new Vector3(1,0,0),(float)(NorthAzimuth*Math.PI/180),false);			
			ViewDirection.Z = 1.0f;
			return Vector3.Add(ViewPosition,Vector3.Multiply(ViewDirection,100));			
		}

		/// <summary>
		/// Does nothing when the database has no tree of that type. Otherwise the first tree with a
		/// matching Type supplies the stats.
		/// </summary>
		public void SetTreeType(String aType)
		{
			TreeData aTreeData = TreeTypesDatabase.Instance.TreeDataFromType(aType);
			if (aTreeData != null)
			{
				TreeData.CopyStats(aTreeData,this);
				this.Type = aType;
			}
		}
		
		#region Save/Load-Functions
		public void Save(XmlTextWriter writer)
		{
			Save(writer,"TreeData");
		}
		/// <summary>
		/// Numbers are written with the current culture, so TreeTypesDatabase switches to the
		/// invariant culture before saving. isEmbedded isn't written; loaders set it from where the
		/// data came from.
		/// </summary>
		public void Save(XmlTextWriter writer, String NodeTitle)
		{
			writer.WriteStartElement(NodeTitle);
				XML.SaveXML("Position",Position,writer);
					writer.WriteAttributeString("Height",Height.ToString());
					writer.WriteAttributeString("Width",Width.ToString());
					writer.WriteAttributeString("Color",Color.ToArgb().ToString());
					writer.WriteAttributeString("ID",ID.ToString());
					writer.WriteAttributeString("TrunkHeight",TrunkHeight.ToString());
					writer.WriteAttributeString("TrunkWidth",TrunkWidth.ToString());
					writer.WriteAttributeString("TrunkColor",TrunkColor.ToArgb().ToString());
					writer.WriteAttributeString("Name",Name);
					writer.WriteAttributeString("Type",Type);
					writer.WriteAttributeString("GroupID",GroupID.ToString());
					writer.WriteAttributeString("PhaseID",PhaseID.ToString());
					CostsValues.Save(writer);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Attributes are read from the element the reader is on. Each optional value has its own
		/// fallback for a missing or unparsable value, and these differ from the field
		/// initializers: Height and Width fall back to 7 instead of 18 and 9, and TrunkHeight to 2
		/// instead of 5.
		/// </summary>
		public void Load(XmlReader reader)
		{
			Position = Utils.XML.LoadXMLVector("Position",reader);
			try
			{
				Height = float.Parse(reader["Height"]);
			}
			catch
			{
				Height = 7.0f;
			}
			try
			{
				Width = float.Parse(reader["Width"]);
			}
			catch
			{
				Width = 7.0f;
			}
			try
			{
				Color = Color.FromArgb(int.Parse(reader["Color"]));
			}
			catch 
			{
				Color = Color.LawnGreen;
			}
			// ID has no fallback, so a missing or non-numeric ID throws out of Load.
			ID = long.Parse(reader["ID"]);
			try
			{
				TrunkHeight = float.Parse(reader["TrunkHeight"]);
			}
			catch
			{
				TrunkHeight = 2.0f;
			}
			try
			{
				TrunkWidth = float.Parse(reader["TrunkWidth"]);
			}
			catch
			{
				TrunkWidth = 1.2f;
			}
			try
			{
				TrunkColor = Color.FromArgb(int.Parse(reader["TrunkColor"]));
			}
			catch 
			{
				TrunkColor = Color.BurlyWood;
			}
			Name = reader["Name"];
			if (Name == null)
			{
				Name = "";
			}
			Type = reader["Type"];
			if (Type == null)
			{
				Type = "";
			}
			try
			{
				GroupID = long.Parse(reader["GroupID"]);
			}
			catch
			{
				GroupID = -1;
			}
			try
			{
				PhaseID = long.Parse(reader["PhaseID"]);
			}
			catch
			{
				PhaseID = -1;
			}
			// This comes after all attribute reads because reading the subtree moves the reader
			// off the element whose attributes were read.
			reader = reader.ReadSubtree();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "CostValueItemCollectionData")
				{
          CostsValues.Load(reader);
				}
			}			
		}
		
		#endregion Save/Load-Functions

	}
}
