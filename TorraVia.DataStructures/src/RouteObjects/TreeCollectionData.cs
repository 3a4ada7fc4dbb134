/*
 * Keeps a list of TreeData items and finds them by ID through a sorted key array that is rebuilt
 * on demand. It also finds trees by name or type, removes them, saves and loads them as XML,
 * builds a colour palette and generates random clusters of trees. IDs come from a static counter
 * shared by every collection in the process. Add sets the counter to the added tree's ID or to one
 * above its old value, whichever is larger, and NewTreeID increments it. GetTreeFromID and
 * GetIndexFromID rebuild the arrays when Count has changed, and rebuild and search once more when
 * the cached entry no longer matches.
 */
using System;
using System.Drawing;
using System.Collections;
using SharpDX;
using Color = System.Drawing.Color;
using TorraVia.Utils;
using System.Xml;

namespace TorraVia.DataStructures.RouteObjects
{
	public class TreeCollectionData : System.Collections.CollectionBase
	{
		/// <summary>
		/// Because the counter is static and Add raises it to at least each added ID, NewTreeID
		/// returns a value above every ID that has passed through Add on any collection.
		/// </summary>
		private static long MaxTreeID = 1;
		/// <summary>
		/// HashKeys holds the tree IDs sorted ascending, and HashIndices holds the list position of
		/// each one, kept paired by Array.Sort. NKeys is the Count when the arrays were last built.
		/// </summary>
		private long[] HashKeys;
		private int[] HashIndices;
		private int NKeys = 0;


		/// <summary>
		/// The arrays are reallocated only when the list has grown past NKeys, so after removals
		/// they can be longer than Count. Slots past Count get a fixed negative key before sorting.
		/// Example: IDs 7, 3 and 5 at positions 0 to 2 give HashKeys 3, 5, 7 and HashIndices 1, 2,
		/// 0.
		/// </summary>
		public void UpdateHashArray()
		{
			lock (this)
			{
				if (this.Count == 0)
				{
					NKeys = 0;
					HashKeys = null;
					return;
				}
				if (NKeys < Count)
				{
					HashKeys = new long[Count];
					HashIndices = new int[Count];
				}
				for (int i = 0; i <= Count-1; i++)
				{
					HashKeys[i] = this[i].ID;
					HashIndices[i] = i;
				}
				for (int i = Count; i <= HashKeys.Length-1; i++)
				{
					HashKeys[i] = -2414;
				}
				NKeys = Count;
				Array.Sort(HashKeys,HashIndices);

			}
		}
		
		public TreeData this[int i]
		{
			get
			{
				return (TreeData) List[i];
			}
			set
			{
				List[i] = value;
			}
		}

		public void Add(TreeData aTree)
		{
			TreeCollectionData.MaxTreeID = Math.Max(aTree.ID,TreeCollectionData.MaxTreeID+1);
			List.Add(aTree);
		}

		/// <summary>
		/// Builds a palette that starts with black and gray, then stores in each tree the palette
		/// position of its canopy colour and its trunk colour, adding each colour once. Example:
		/// two LawnGreen trees with BurlyWood trunks give Black, Gray, LawnGreen, BurlyWood, and
		/// indices 2 and 3 for both trees.
		/// </summary>
		public Color[] SetColorArray()
		{
			System.Collections.ArrayList l_ColorArrayList = new System.Collections.ArrayList();
			l_ColorArrayList.Add(Color.Black);
			l_ColorArrayList.Add(Color.Gray);
			for (int i = 0; i <= Count-1; i++)
			{
				this[i].iColorIndexCanopy = AddColorToArrayList(l_ColorArrayList,this[i].Color);				
				this[i].iColorIndexTrunk = AddColorToArrayList(l_ColorArrayList,this[i].TrunkColor);				
			}
			Color[] arrayColors = new Color[l_ColorArrayList.Count];
			for (int i = 0; i <= l_ColorArrayList.Count-1; i++)
			{
				arrayColors[i] = (Color) l_ColorArrayList[i];
			}
			return arrayColors;			
		}

		private int AddColorToArrayList(System.Collections.ArrayList ColorArray, Color aColor)
		{
			int i;
			for (i = 0; i <= ColorArray.Count-1; i++)
			{				
				// System.Drawing.Color equality also compares whether a colour is named, so a
				// named colour and FromArgb with the same value get separate palette entries.
				if ((Color) ColorArray[i] == aColor)
				{
					return i;
				}
			}
			ColorArray.Add(aColor);
			return (ColorArray.Count - 1);
		}

		public void AddCopy(TreeData aTreeData)
		{
			TreeData aD = new TreeData();
			TreeData.Copy(aTreeData,aD);
			this.Add(aD);
		}

		/// <summary>
		/// Counts the trees earlier in the list that have the same name. The first keeps its plain
		/// name and later ones get their occurrence number, so the third "Oak" becomes "Oak (3)".
		/// </summary>
		public string GetUniqueTreeName(int iTreeIndex)
		{			
			int num_dup = 0;
			int i;
			for (i = 0; i < iTreeIndex; i++)
			{
				if (this[i].Name == this[iTreeIndex].Name)
				{
					num_dup++;
				}
			}
			string new_name = this[iTreeIndex].Name;
			if (new_name == null )
			{
				new_name = "";
			}
			if (num_dup > 0)
			{		
				num_dup++;
				new_name = new_name + " (" + num_dup.ToString() + ")";				
			}
			return new_name;
		}

		/// <summary>
		/// Adds nTrees copies of sourceTree spread over a square of side radius centred on the
		/// origin, keeping the source's Z. Height, width and colours vary by the given percentages.
		/// Each copy gets a new ID. The same seed gives the same layout, and a NaN radius adds
		/// nothing.
		/// </summary>
		public void ConstructTreeSprayCollection(TreeData sourceTree, int seed, int nTrees, float radius, int heightVariation, int colorVariation, int widthVariation, int clusteringVariation)
		{
			if (float.IsNaN(radius))
			{
				return;
			}
			System.Random r = new System.Random(seed);
			double separationLimit = 0;
			if (nTrees > 1)
			{
				// Minimum spacing in unit-square coordinates. Example: 25 trees with
				// clusteringVariation 0 give 0.6/(5-1) = 0.15, and clusteringVariation 100 lowers
				// it to 0.
				separationLimit = (0.6 - 0.006 * (double) (clusteringVariation)) / (Math.Sqrt((double) nTrees) - 1);
			}

			Vector3[] coords = new Vector3[nTrees];
			double Rval;
			double Gval;
			int counter = 0;
			bool bSeparationFlag = true;
			for (int N = 0; N <= nTrees-1; N++)
			{
				bSeparationFlag = true;
				counter = 0;
				// Draws points until no earlier point lies within separationLimit on both X and Y.
				// After 200 tries it keeps the last draw, so crowded settings still finish.
				do
				{
					bSeparationFlag = true;
					Rval = r.NextDouble();
					Gval = r.NextDouble();
					for (int i = 0; i<N; i++)
					{
						if ((Math.Abs(Rval-coords[i].X) < separationLimit) && (Math.Abs(Gval-coords[i].Y) < separationLimit))
						{
							bSeparationFlag = false;
							break;
						}
					}
					counter++;
				}while (!bSeparationFlag && counter<200 );
				coords[N] = new Vector3((float)Rval,(float)Gval,0);
			}
			TreeData Tree_i;
			for (int i = 0; i < nTrees; i++)
			{
				Tree_i = new TreeData();
				TreeData.Copy(sourceTree,Tree_i);
				Tree_i.Position = new Vector3(coords[i].X*radius - 0.5f*radius, coords[i].Y*radius - 0.5f*radius, sourceTree.Position.Z);
				Rval = r.NextDouble();
				// Height and trunk height share one draw, so they scale together. Example: Height
				// 18, heightVariation 20 and a draw of 0.75 give 18 + 18*0.2*0.25 = 18.9.
				Tree_i.TrunkHeight = (float)(sourceTree.TrunkHeight + Tree_i.TrunkHeight*heightVariation*0.01*(Rval-0.5));
				Tree_i.Height = (float)(sourceTree.Height + Tree_i.Height*heightVariation*0.01*(Rval-0.5));
				Gval = Rval*r.NextDouble();
				// The widths reuse the height draw shifted by 0.25, so the factor lies in [-0.25,
				// 0.75). Example: a draw of 0.75 with widthVariation 20 turns Width 9 into 9 +
				// 9*0.2*0.5 = 9.9.
				Tree_i.TrunkWidth = (float)(sourceTree.TrunkWidth + Tree_i.TrunkWidth*widthVariation*0.01*(Rval-0.25));
				Tree_i.Width = (float)(sourceTree.Width + Tree_i.Width*widthVariation*0.01*(Rval-0.25));
                Rval = r.NextDouble();
				// All three trunk channels move by the same amount, up to colorVariation/2 levels
				// either way, and are clamped to 0..255.
				Tree_i.TrunkColor = Color.FromArgb( (int)Math.Max(0,Math.Min(255,Tree_i.TrunkColor.R + (Rval-0.5)*colorVariation*0.01*100)) ,
												 (int)Math.Max(0,Math.Min(255,Tree_i.TrunkColor.G + (Rval-0.5)*colorVariation*0.01*100)),
												 (int)Math.Max(0,Math.Min(255,Tree_i.TrunkColor.B + (Rval-0.5)*colorVariation*0.01*100)));
                Gval = r.NextDouble();
				// Canopy red uses the trunk's draw and green uses a new draw, each moving up to
				// 1.1 times colorVariation levels.
				Tree_i.Color = Color.FromArgb( (int)Math.Max(0,Math.Min(255,Tree_i.Color.R + (Rval-0.5)*colorVariation*0.01*220)) ,
												 (int)Math.Max(0,Math.Min(255,Tree_i.Color.G + (Gval-0.5)*colorVariation*0.01*220)),
												 Math.Max(0,Math.Min(255,(int)Tree_i.Color.B))  ); //Blue is not varied

				// Replaces the source ID that TreeData.Copy carried over.
				Tree_i.ID = this.NewTreeID();
				this.Add (Tree_i);
			}
		}

		public bool TreeIDExists(long ID)
		{
			foreach (TreeData aTree in this)
			{
				if (ID == aTree.ID)
				{
					return true;
				}
			}
			return false;
		}

		public long NewTreeID()
		{
			TreeCollectionData.MaxTreeID = TreeCollectionData.MaxTreeID + 1;
			return TreeCollectionData.MaxTreeID;
		}

		/// <summary>
		/// Binary search on the sorted keys. If the list entry found no longer has that ID, because
		/// the list was edited without changing Count, the arrays are rebuilt and searched again.
		/// Returns null for an empty list or an ID that isn't found.
		/// </summary>
		public TreeData GetTreeFromID(long ID)
		{
			if (this.Count != this.NKeys)
			{
				UpdateHashArray();
			}
			if (HashKeys == null)
			{
				return null;
			}
			int index;
			index = Array.BinarySearch(HashKeys,ID);
			if ((index >= 0) && (this[HashIndices[index]].ID == ID))
			{
				return this[HashIndices[index]];
			}
			else
			{
				UpdateHashArray();
				index = Array.BinarySearch(HashKeys,ID);
				if (index >= 0)
				{
					return this[HashIndices[index]];
				}
				else
				{
					return null;
				}
			}
		}

		public TreeData GetTreeFromName(String Name)
		{
			foreach (TreeData aTree in this)
			{
				if (Name == aTree.Name)
				{
					return aTree;
				}
			}
			return null;
		}

		public TreeData GetTreeFromType(String Type)
		{
			foreach (TreeData aTree in this)
			{
				if (Type == aTree.Type)
				{
					return aTree;
				}
			}
			return null;
		}



		/// <summary>
		/// Uses the same search as GetTreeFromID but returns the list position, or -1.
		/// </summary>
		public int GetIndexFromID(long ID)
		{
			if (this.Count != NKeys)
			{
				UpdateHashArray();
			}
			if (HashKeys == null)
			{
				return -1;
			}
			int index;
			index = Array.BinarySearch(HashKeys,ID);
			if ((index >= 0) && (this[HashIndices[index]].ID == ID))
			{
				return HashIndices[index];
			}
			else
			{
				UpdateHashArray();
				index = Array.BinarySearch(HashKeys,ID);
				if (index >= 0)
				{
					return HashIndices[index];
				}
				else
				{
					return -1;
				}
			}
		}
		
		/// <summary>
		/// Matches by reference, not by ID, and removes only the first match.
		/// </summary>
		public void RemoveTree(TreeData aTreeData)
		{
			for (int i = 0; i <= Count-1; i++)
			{
				if ((Object) aTreeData == (Object) this[i])
				{		
					RemoveAt(i);	
					return;
				}
			}
		}

		public void RemoveTree(long ID)
		{
			for (int i = 0; i <= Count-1; i++)
			{
				if (ID == this[i].ID)
				{		
					RemoveAt(i);	
					return;
				}
			}
		}

		/// <summary>
		/// Tries "Tree 1" through "Tree 1000" and returns the first unused name. If every one is
		/// taken it returns "Tree 1000".
		/// </summary>
		public String GetNextAvailableTreeName()
		{
			bool NameExists = false;
			String Name = "";
			for (int j = 1; j <= 1000; j++)
			{
				Name = "Tree " + j.ToString();
				NameExists = false;
				for (int i = 0; i <= Count-1; i++)
				{
					if (this[i].Name == Name)
					{					
						NameExists = true;
						break;
					}
				}
				if (!NameExists)
				{
					return Name;
				}
			}
			return Name;
		}

		/// <summary>
		/// Treats each tree as a vertical segment from Position up by Height. A tree qualifies when
		/// Utils.Distances.LineToLineSectionDistance gives a distance under half its Width and a
		/// positive line parameter. The qualifying tree whose LineDirectionInt point lies nearest
		/// ViewPosition wins. Returns -1, with MinDistanceToTree still float.MaxValue, when no tree
		/// qualifies.
		/// </summary>
		public int ClosestTreeIndex(Vector3 ViewPosition, Vector3 ViewLineDirection, out float MinDistanceToTree)
		{
			int index;
			index = -1;
			MinDistanceToTree = float.MaxValue;
			float thisMinDistance;
			float LineParameter = new float();
			Vector3 LineDirectionInt = new Vector3();
			Vector3 T = new Vector3();
			for (int i = 0; i <= Count-1; i++)
			{
				float findDistance = Utils.Distances.LineToLineSectionDistance(ViewPosition,ViewLineDirection,out LineParameter,out LineDirectionInt,this[i].Position, new Vector3(this[i].Position.X,this[i].Position.Y,this[i].Position.Z+this[i].Height),out T);
				if ((findDistance < this[i].Width*0.5f) && (LineParameter > 0))
				{
					thisMinDistance = Vector3.Subtract(LineDirectionInt,ViewPosition).Length();
					if (thisMinDistance < MinDistanceToTree)
					{
						MinDistanceToTree = thisMinDistance;
						index = i;
					}
				}
			}
			return index;
		}

		public void Save(XmlTextWriter writer)
		{				
			writer.WriteStartElement("TreeCollectionData");			
			for (int i = 0; i < Count; i++)
			{
				this[i].Save(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Clears the list, then reads the TreeData elements inside the current element. Because
		/// Add raises the shared counter to at least each loaded ID, later NewTreeID calls return
		/// higher values.
		/// </summary>
		public void Load(XmlReader reader)
		{
			Clear();
			reader = reader.ReadSubtree();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "TreeData")
				{
					TreeData newTree = new TreeData();
					newTree.Load(reader);					
					Add(newTree);
				}
			}
		}		
	}
}
