/*
 * Holds one advisor condition and the helpers that evaluate it. A condition pairs a trigger
 * variable with a threshold kept in SI units, a flag saying whether the threshold is a maximum or
 * a minimum, and report display flags, and it can hold a nested condition collection. Save writes
 * these as attributes of one XML element, and Load reads them back by the same attribute names
 * before handing any nested collection element to that collection. The static helpers map each
 * trigger variable to a display label and to a measurement kind that UnitService turns into unit
 * symbols and conversion factors. They also compute the variable's value for a block, from its
 * stats, movement, costs, coordinates and floors, or for a route, and GetDescription joins the
 * label, the converted threshold and the unit symbol into one sentence.
 */
using System;
using TorraVia.DataStructures;
using TorraVia.Units;
using TorraVia.Utils;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Routes;
using SharpDX;
using System.Collections.Generic;
using System.Xml;


namespace TorraVia.DataStructures.Advisor
{
	/// <summary>
	/// Mutable data holder: all settings are public fields, so callers read and write them
	/// directly. Copy is the way to duplicate one.
	/// </summary>
	public class AdvisorConditionData
	{
        /// <summary>
        /// Optional nested conditions. Save writes them only when this is non-null, and Copy gives
        /// the target its own new instance instead of sharing this one.
        /// </summary>
        public AdvisorConditionCollectionData AdvisorConditions;
        public string Name = "";
        public bool isEnabled = true;
		/// <summary>
		/// Chooses the comparison wording in GetDescription: true gives "is greater than", false
		/// gives "is less than".
		/// </summary>
		public bool isMax = false;
        /// <summary>
        /// Stored in SI units; GetDescription multiplies it by UnitService's factor for the
        /// variable's measurement kind before showing it.
        /// </summary>
        public double TriggerValue = 0.0;
		/// <summary>
		/// Saved and loaded by enum member name, so renaming a member stops older files from
		/// restoring it and leaves the field at its current value.
		/// </summary>
		public AdvisorTriggerVariable TriggerVariable = AdvisorTriggerVariable.None;
		
		// using this to pass blocks and routes around
        public long ID = 0;
		/// <summary>
		/// The constructor creates these lists empty, so callers can add to them without null
		/// checks. Neither Save nor Copy carries their contents.
		/// </summary>
		public List<long> BlockIDs;
		public List<long> RouteIDs;
		public List<double> BlockValues;
		public List<double> RouteValues;
		public List<int> iSubconditionViolated;
		
		// report settings
		public bool isExpanded = true;
		/// <summary>
		/// Report display flag; Save and Load keep it, but Copy does not, so a copy keeps its own
		/// value.
		/// </summary>
		public bool isExpandedAlerts = true;
        /// <summary>
        /// Saved, loaded and copied together with BlockType.
        /// </summary>
        public bool isAnyBlock = true;
        public BlockData.BlockTypes BlockType = BlockData.BlockTypes.Building;
		
		/// <summary>
		/// Declaration order matters: None has value 0, so Enum.GetValues yields it first, and
		/// StringToAdvisorTriggerVariable relies on that to map an empty label to None. Every
		/// member needs a matching branch in AdvisorTriggerVariableToString and
		/// GetMeasurementStringFromTriggerVariable; a member left out gets an empty label and no
		/// unit.
		/// </summary>
		public enum AdvisorTriggerVariable
		{
			None,
			GFA,
			NFA,
			NoStoreys,
			NoBasements,
			FloorAreaRatio,
			UnitFloorArea,
			HabRoomDensity,
			HabRoomNumber,
			NoUnits,
			NoResUnits,
			Population,
			PopulationDensity,
			ResPopulation,
			NetResDensity,
			NoEntrances,
			PerimeterLength,
			HouseWidth,
			BlockDepth,
			Parking,
			ParkingRequired,
			ParkingNet,
			DailyTrips,
			ElectricityTotal,
			ElectricityPerUnit,
			ElectricityPerArea,
			ElectricityPerPerson,
			GasTotal,
			GasPerUnit,
			GasPerArea,
			GasPerPerson,
            OnsiteTotal,
            OnsitePerUnit,
            OnsitePerArea, 
            OnsitePerPerson,
            WaterTotal,
			WaterPerUnit,
			WaterPerArea,
			WaterPerPerson,
			RefuseTotal,
			RefusePerUnit,
			RefusePerArea,
			RefusePerPerson,
			CO2Emissions,
			CO2Embodied,
			AppraisalNetPosition,
			AppraisalTotalIncome,
			AppraisalTotalCost,
			AppraisalNetPositionPerArea,
			AppraisalTotalIncomePerArea,
			AppraisalTotalCostPerArea,
			AppraisalSale,
			AppraisalRental,
			AppraisalIncome,
			AppraisalCost,
			AppraisalConstruction,
			AppraisalNetPresentValue,
			X,
			Y,
			Z,
			BuildingHeight,
			RoofLevel,
			BuildingVolume,
			Envelope,
			BlockInteriorArea,
			EnvelopeToVolume,
			RouteLength,
			RouteGradient,
			RouteHeightWidthRatio,
			RouteEntrancesPerLength

		}
		
		/// <summary>
		/// Creates the five match lists empty and keeps every other field at its declared default,
		/// such as Name = "" and isEnabled = true.
		/// </summary>
		public AdvisorConditionData()
		{
			this.BlockIDs = new List<long>();
			this.RouteIDs = new List<long>();
			this.BlockValues = new List<double>();
			this.RouteValues = new List<double>();
			this.iSubconditionViolated = new List<int>();
		}

        /// <summary>
        /// The match lists are created by the parameterless constructor.
        /// </summary>
        public AdvisorConditionData(string aName, bool aisEnabled, bool aisMax, double aTriggerValue, AdvisorTriggerVariable aTriggerVariable, bool aisAnyBlock, BlockData.BlockTypes aBlockType) : this()
		{
			// Only the settings passed as arguments are assigned; ID, the expansion flags and
			// AdvisorConditions keep their defaults.
			this.Name = aName;
            this.isEnabled = aisEnabled;
            this.isMax = aisMax;
			this.TriggerValue = aTriggerValue;
			this.TriggerVariable = aTriggerVariable;
            this.isAnyBlock = aisAnyBlock;
            this.BlockType = aBlockType;
		}
		
		/// <summary>
		/// Writes one element named NodeTitle, puts every scalar setting on it as an attribute, and
		/// places the optional nested collection inside it before closing it. The caller chooses
		/// the element name, and Load reads the attributes from whatever element the reader is
		/// positioned on.
		/// </summary>
		public void Save(XmlTextWriter writer, string NodeTitle)
		{
            writer.WriteStartElement(NodeTitle);

            writer.WriteAttributeString("Name",Name);
            // bool.ToString writes "True" or "False", and bool.Parse in Load accepts both.
            writer.WriteAttributeString("isEnabled", isEnabled.ToString());
			writer.WriteAttributeString("isMax",isMax.ToString());
            // Written with the current culture, and double.Parse in Load also uses the current
            // culture. The value reads back correctly when saving and loading use the same number
            // format.
            writer.WriteAttributeString("TriggerValue", TriggerValue.ToString());
            // Stored as the member name, not its number, so reordering the enum does not change
            // what a saved file means.
            writer.WriteAttributeString("TriggerVariable", Enum.GetName(typeof(AdvisorConditionData.AdvisorTriggerVariable), TriggerVariable));
			writer.WriteAttributeString("isAnyBlock",isAnyBlock.ToString());
			writer.WriteAttributeString("BlockType",Enum.GetName(typeof(BlockData.BlockTypes),BlockType));

			writer.WriteAttributeString("isExpandedAlerts",this.isExpandedAlerts.ToString());
			writer.WriteAttributeString("isExpanded",this.isExpanded.ToString());
			writer.WriteAttributeString("ID", this.ID.ToString());

			// A null collection writes no child element, and Load then finds nothing nested to
			// read.
			if(AdvisorConditions != null)
			{
				AdvisorConditions.Save(writer, "AdvisorSubConditionData");
			}
			
			writer.WriteEndElement();

		}
		
		/// <summary>
		/// Reads attributes from the element the reader is on, in three separately guarded groups,
		/// then walks only that element's subtree looking for a nested collection. A failure in one
		/// group does not stop the later groups.
		/// </summary>
		public void Load(XmlReader reader)
		{
			try
			{
                // If any attribute in this group is missing or cannot be parsed, the exception
                // skips the rest of the group and the empty catch swallows it. Fields already
                // assigned keep their new values, and the later ones keep their old values.
                this.Name = reader["Name"];
                this.isEnabled = bool.Parse(reader["isEnabled"]);
				this.isMax = bool.Parse(reader["isMax"]);
                this.TriggerValue = double.Parse(reader["TriggerValue"]);
                // Matches the saved name against each member's name; if none matches,
                // TriggerVariable keeps the value it already had.
                string TryParser1 = reader["TriggerVariable"];
				// For example, the saved text "NoStoreys" matches on the NoStoreys member and the
				// loop stops there.
				foreach(AdvisorTriggerVariable atv in Enum.GetValues(typeof(AdvisorTriggerVariable)))
				{
					if (Enum.GetName(typeof(AdvisorTriggerVariable), atv) == TryParser1)
					{
						TriggerVariable = atv;
						break;
					}
				}
				
				// BlockType is matched by name in the same way, and an unknown name leaves the
				// current BlockType.
				isAnyBlock = bool.Parse(reader["isAnyBlock"]);
				string TryParser = reader["BlockType"];
				foreach(BlockData.BlockTypes bt in Enum.GetValues(typeof(BlockData.BlockTypes)))
				{
					if(Enum.GetName(typeof(BlockData.BlockTypes), bt) == TryParser)
					{
						BlockType = bt;
						break;
					}
				}
				
			}
			catch
			{
			}
			
			// A missing or invalid ID attribute resets ID to 0 and does not leave the previous
			// value.
			try
			{
				this.ID = long.Parse(reader["ID"]);
			}
			catch
			{
				this.ID = 0;
			}
			
			// If isExpanded cannot be read, it falls back to true. If isExpandedAlerts alone
			// fails, isExpanded has already been set and isExpandedAlerts keeps its previous
			// value.
			try
			{
				this.isExpanded = bool.Parse(reader["isExpanded"]);
				this.isExpandedAlerts = bool.Parse(reader["isExpandedAlerts"]);
			}
			catch
			{
				this.isExpanded = true;
			}
			
			// ReadSubtree limits the loop below to this element and its descendants, so reading
			// stops at this element's end and does not run into the parent's later siblings.
			reader = reader.ReadSubtree();
			
			// Every descendant element with the collection's element name is handed to the
			// collection's Load, together with the child element name it should use.
			while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "AdvisorConditionCollectionData")
                {
                    // AdvisorConditions is not created here, so the caller must assign it before
                    // Load when the XML holds a nested collection element.
                    AdvisorConditions.Load(reader, "AdvisorSubConditionData");
                }
			}
		}
		
		#region functions
		/// <summary>
		/// Copies the condition's settings and expansion flag from fromACD onto an existing toACD.
		/// toACD keeps its own ID, isExpandedAlerts and match lists.
		/// </summary>
		public static void Copy(AdvisorConditionData fromACD, AdvisorConditionData toACD)
		{
			toACD.Name = fromACD.Name;
			toACD.isEnabled = fromACD.isEnabled;
            toACD.isMax = fromACD.isMax;
            toACD.TriggerValue = fromACD.TriggerValue;
            toACD.TriggerVariable = fromACD.TriggerVariable;
			toACD.isAnyBlock = fromACD.isAnyBlock;
			toACD.BlockType = fromACD.BlockType;
			// isExpanded is copied, but isExpandedAlerts is not.
			toACD.isExpanded = fromACD.isExpanded;
			
			// The nested collection is copied into a new instance, so later edits to the copy do
			// not change the source. A null source collection makes the target's collection null
			// as well.
			if(fromACD.AdvisorConditions != null)
			{
				toACD.AdvisorConditions = new AdvisorConditionCollectionData();
				AdvisorConditionCollectionData.Copy(fromACD.AdvisorConditions,toACD.AdvisorConditions);
			}
			else
			{
				toACD.AdvisorConditions = null;
			}
		}

		/// <summary>
		/// Returns the label shown to the user for a trigger variable. The checks run in order and
		/// the first match returns. StringToAdvisorTriggerVariable maps labels back to variables,
		/// so each label must stay unique.
		/// </summary>
		public static string AdvisorTriggerVariableToString(AdvisorTriggerVariable v)
		{

			// None maps to the empty string. This is also the result for any value that has no
			// branch below.
			if (v == AdvisorTriggerVariable.None)
			{
			    return "";
			}
			
			if (v == AdvisorTriggerVariable.GFA)
			{
			    return "Gross Floor Area";
			}
			
			if (v == AdvisorTriggerVariable.NFA)
			{
			    return "Net Floor Area";
			}
			
			if (v == AdvisorTriggerVariable.NoStoreys)
			{
			    return "Number of Storeys";
			}
			
			if (v == AdvisorTriggerVariable.NoBasements)
			{
			    return "Number of Basements";
			}
			
			if (v == AdvisorTriggerVariable.FloorAreaRatio)
			{
			    return "Floor Area Ratio";
			}
			
			if (v == AdvisorTriggerVariable.UnitFloorArea)
			{
			    return "Ave. Unit Floor Area";
			}
			
			if (v == AdvisorTriggerVariable.HabRoomDensity)
			{
			    return "Hab. Room Density";
			}
			
			if (v == AdvisorTriggerVariable.HabRoomNumber)
			{
			    return "Hab. Room Number";
			}
			
			if (v == AdvisorTriggerVariable.NoUnits)
			{
			    return "Number of Units";
			}
			
			if (v == AdvisorTriggerVariable.NoResUnits)
			{
			    return "Number of Res. Units";
			}
			
			if (v == AdvisorTriggerVariable.Population)
			{
			    return "Population";
			}
			
			if (v == AdvisorTriggerVariable.ResPopulation)
			{
			    return "Residential Population";
			}
			
			if (v == AdvisorTriggerVariable.PopulationDensity)
			{
			    return "Population Density";
			}
			
			if (v == AdvisorTriggerVariable.NetResDensity)
			{
			    return "Net Residential Density";
			}
			
			if (v == AdvisorTriggerVariable.NoEntrances)
			{
			    return "Number of Entrances";
			}
			
			if (v == AdvisorTriggerVariable.PerimeterLength)
			{
			    return "Perimeter Length";
			}

			if (v == AdvisorTriggerVariable.HouseWidth)
			{
			    return "House Width";
			}

			if (v == AdvisorTriggerVariable.BlockDepth)
			{
			    return "Block Depth";
			}
			
			if (v == AdvisorTriggerVariable.Parking)
			{
			    return "Parking Spaces";
			}
			
			if (v == AdvisorTriggerVariable.ParkingRequired)
			{
			    return "Required Parking Spaces";
			}
			
			if (v == AdvisorTriggerVariable.ParkingNet)
			{
			    return "Net Parking Spaces";
			}
			
			if (v == AdvisorTriggerVariable.DailyTrips)
			{
			    return "Daily Generated Trips";
			}
			
			if (v == AdvisorTriggerVariable.ElectricityTotal)
			{
			    return "Electricity Use Total";
			}
			
			if (v == AdvisorTriggerVariable.ElectricityPerUnit)
			{
			    return "Electricity Use / Unit";
			}
			
			if (v == AdvisorTriggerVariable.ElectricityPerArea)
			{
			    return "Electricity Use / Area";
			}
			
			if (v == AdvisorTriggerVariable.ElectricityPerPerson)
			{
			    return "Electricity Use / Person";
			}
			
			if (v == AdvisorTriggerVariable.GasTotal)
			{
			    return "Gas Use Total";
			}
			
			if (v == AdvisorTriggerVariable.GasPerUnit)
			{
			    return "Gas Use / Unit";
			}
			
			if (v == AdvisorTriggerVariable.GasPerArea)
			{
			    return "Gas Use / Area";
			}
			
			if (v == AdvisorTriggerVariable.GasPerPerson)
			{
			    return "Gas Use / Person";
			}
			
            if (v == AdvisorTriggerVariable.OnsiteTotal)
            {
                return "Onsite Generation Total";
            }
            
			if (v == AdvisorTriggerVariable.OnsitePerUnit)
			{
			    return "Onsite Generation / Unit";
			}
			
			if (v == AdvisorTriggerVariable.OnsitePerArea)
			{
			    return "Onsite Generation / Area";
			}
			
			if (v == AdvisorTriggerVariable.OnsitePerPerson)
			{
			    return "Onsite Generation / Person";
			}
			
			if (v == AdvisorTriggerVariable.WaterTotal)
			{
			    return "Water Use Total";
			}
			
			if (v == AdvisorTriggerVariable.WaterPerUnit)
			{
			    return "Water Use / Unit";
			}
			
			if (v == AdvisorTriggerVariable.WaterPerArea)
			{
			    return "Water Use / Area";
			}
			
			if (v == AdvisorTriggerVariable.WaterPerPerson)
			{
			    return "Water Use / Person";
			}
			
			if (v == AdvisorTriggerVariable.RefuseTotal)
			{
			    return "Refuse Total";
			}
			
			if (v == AdvisorTriggerVariable.RefusePerUnit)
			{
			    return "Refuse / Unit";
			}
			
			if (v == AdvisorTriggerVariable.RefusePerArea)
			{
			    return "Refuse / Area";
			}
			
			if (v == AdvisorTriggerVariable.RefusePerPerson)
			{
			    return "Refuse / Person";
			}
			
			if (v == AdvisorTriggerVariable.CO2Embodied)
			{
			    return "Embodied CO2";
			}
			
			if (v == AdvisorTriggerVariable.CO2Emissions)
			{
			    return "CO2 Emissions";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalNetPosition)
			{
			    return "Net Value";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalTotalIncome)
			{
			    return "Total Income";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalTotalCost)
			{
			    return "Total Costs";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalNetPositionPerArea)
			{
			    return "Net Value / Area";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalTotalIncomePerArea)
			{
			    return "Total Income / Area";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalTotalCostPerArea)
			{
			    return "Total Cost / Area";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalSale)
			{
			    return "Appraisal Sales Value";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalRental)
			{
			    return "Appraisal Rental Value";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalIncome)
			{
			    return "Appraisal Income Value";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalCost)
			{
			    return "Appraisal Cost";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalConstruction)
			{
			    return "Appraisal Construction Cost";
			}
			
			if (v == AdvisorTriggerVariable.AppraisalNetPresentValue)
			{
			    return "Net Present Value";
			}
			
			if (v == AdvisorTriggerVariable.X)
			{
			    return "X";
			}
			
			if (v == AdvisorTriggerVariable.Y)
			{
			    return "Y";
			}
			
			if (v == AdvisorTriggerVariable.Z)
			{
			    return "Z";
			}
			
			if (v == AdvisorTriggerVariable.BuildingHeight)
			{
			    return "Building Height";
			}
			
			if (v == AdvisorTriggerVariable.RoofLevel)
			{
			    return "Roof Level";
			}
			
			if (v == AdvisorTriggerVariable.BuildingVolume)
			{
			    return "Building Volume";
			}
			
			if (v == AdvisorTriggerVariable.Envelope)
			{
			    return "Approx. Envelope";
			}
			
			if (v == AdvisorTriggerVariable.BlockInteriorArea)
			{
			    return "Block Interior Area";
			}
			
			if (v == AdvisorTriggerVariable.EnvelopeToVolume)
			{
			    return "Envelope To Volume Ratio";
			}
			
			if (v == AdvisorTriggerVariable.RouteLength)
			{
			    return "Route Length";
			}
			
			if (v == AdvisorTriggerVariable.RouteGradient)
			{
			    return "Route Gradient";
			}
			
			if (v == AdvisorTriggerVariable.RouteHeightWidthRatio)
			{
			    return "Route Height Width Ratio";
			}
			
			if (v == AdvisorTriggerVariable.RouteEntrancesPerLength)
			{
			    return "Route Entrances / Length";
			}


		    // Reached only by values that no branch above handles.
		    return "";

		}


        /// <summary>
        /// Reverses AdvisorTriggerVariableToString by trying every member's label in enum order and
        /// returning the first one equal to s. For example, "Net Floor Area" returns NFA, while an
        /// unknown label or "" returns None.
        /// </summary>
        public static AdvisorTriggerVariable StringToAdvisorTriggerVariable(string s)
		{
			// Comparison is exact and case-sensitive, so "net floor area" does not match and
			// yields None.
			foreach(AdvisorTriggerVariable t in Enum.GetValues(typeof(AdvisorTriggerVariable)))
			{
				if(AdvisorTriggerVariableToString(t) == s)
				{
					return t;
				}
			}
			
			return AdvisorTriggerVariable.None;
		}
		
		/// <summary>
		/// Builds the unit text for a variable: the current UnitService symbol for its measurement
		/// kind, plus a suffix. Variables with no measurement kind return "" before UnitService is
		/// called.
		/// </summary>
		public static string GetUnitSymbolStringFromTriggerVariable(AdvisorTriggerVariable v)
		{
			// An empty kind covers None, counts such as NoStoreys, and ratios with no unit, so
			// those show no unit text.
			string unitType = GetMeasurementStringFromTriggerVariable(v);
			if(unitType == "")
			{
				return "";
			}
			string s = UnitService.Instance.GetCurrentSymbol(unitType);
            // Totals get "/yr" because GetBlockValue multiplies these stored figures by 365 to
            // give a yearly amount. Embodied CO2 is not multiplied and gets no suffix.
            if(v == AdvisorTriggerVariable.ElectricityTotal
				||
			 v == AdvisorTriggerVariable.GasTotal
				||
              v == AdvisorTriggerVariable.OnsiteTotal
                ||
			 v == AdvisorTriggerVariable.WaterTotal
				||
			 v == AdvisorTriggerVariable.RefuseTotal
				||
			 v == AdvisorTriggerVariable.CO2Emissions)
			{
				s = s + "/yr";
			}
			
			// Per-unit figures get "/yr/dw", for example an Energy symbol followed by "/yr/dw" for
			// ElectricityPerUnit. Per-area variables get no suffix here.
			if(v == AdvisorTriggerVariable.ElectricityPerUnit
				||
			 v == AdvisorTriggerVariable.GasPerUnit
				||
              v == AdvisorTriggerVariable.OnsitePerUnit
                ||
              v == AdvisorTriggerVariable.WaterPerUnit
				||
			 v == AdvisorTriggerVariable.RefusePerUnit)
			{
				s = s + "/yr/dw";
			}
			
			// Per-person figures get "/yr/person".
			if(v == AdvisorTriggerVariable.ElectricityPerPerson
				||
			 v == AdvisorTriggerVariable.GasPerPerson
				||
              v == AdvisorTriggerVariable.OnsitePerPerson
                ||
              v == AdvisorTriggerVariable.WaterPerPerson
				||
			 v == AdvisorTriggerVariable.RefusePerPerson)
			{
				s = s + "/yr/person";
			}
			
			if(v == AdvisorTriggerVariable.EnvelopeToVolume)
			{
				s = UnitService.Instance.GetCurrentSymbol("Volume") + "/" + UnitService.Instance.GetCurrentSymbol("SmallArea");
			}
			
			// Puts the word in front of the symbol for the inverse-length measurement kind.
			if(v == AdvisorTriggerVariable.RouteEntrancesPerLength)
			{
				s = "entraces" + s;
			}
			
			return s;
		}

		
		/// <summary>
		/// Returns the measurement kind name that UnitService uses for symbols and conversions.
		/// Several variables share one kind; for example GFA, NFA, Envelope and BlockInteriorArea
		/// all use "SmallArea", and every energy variable uses "Energy" whatever its per-unit,
		/// per-area or per-person suffix.
		/// </summary>
		public static string GetMeasurementStringFromTriggerVariable(AdvisorTriggerVariable v)
		{
			switch (v)
			{
				case AdvisorTriggerVariable.GFA:
					{
						return "SmallArea";
					}
				case AdvisorTriggerVariable.NFA:
					{
						return "SmallArea";
					}
				case AdvisorTriggerVariable.UnitFloorArea:
					{
						return "SmallArea";
					}
				case AdvisorTriggerVariable.HabRoomDensity:
					{
						return "InverseArea";
					}
			    case AdvisorTriggerVariable.Population:
					{
						return "People";
					}
				case AdvisorTriggerVariable.ResPopulation:
					{
						return "People";
					}
				case AdvisorTriggerVariable.PopulationDensity:
					{
						return "PopulationDensity";
					}
				case AdvisorTriggerVariable.NetResDensity:
					{
						return "ResidentialDensity";
					}
				case AdvisorTriggerVariable.PerimeterLength:
					{
						return "Length";
					}
				case AdvisorTriggerVariable.HouseWidth:
					{
						return "Length";
					}
				case AdvisorTriggerVariable.BlockDepth:
					{
						return "Length";
					}
				case AdvisorTriggerVariable.Parking:
					{
						return "ParkingSpaces";
					}
				case AdvisorTriggerVariable.ParkingRequired:
					{
						return "ParkingSpaces";
					}
				case AdvisorTriggerVariable.ParkingNet:
					{
						return "ParkingSpaces";
					}
				case AdvisorTriggerVariable.DailyTrips:
					{
						return "Trips";
					}
				case AdvisorTriggerVariable.ElectricityTotal:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.ElectricityPerUnit:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.ElectricityPerArea:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.ElectricityPerPerson:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.GasTotal:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.GasPerUnit:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.GasPerArea:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.GasPerPerson:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.OnsiteTotal:
                    {
                        return "Energy";
                    }
				case AdvisorTriggerVariable.OnsitePerUnit:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.OnsitePerArea:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.OnsitePerPerson:
					{
						return "Energy";
					}
				case AdvisorTriggerVariable.WaterTotal:
					{
						return "Volume";
					}
				case AdvisorTriggerVariable.WaterPerUnit:
					{
						return "Volume";
					}
				case AdvisorTriggerVariable.WaterPerArea:
					{
						return "Volume";
					}
				case AdvisorTriggerVariable.WaterPerPerson:
					{
						return "Volume";
					}
				case AdvisorTriggerVariable.RefuseTotal:
					{
						return "Mass";
					}
				case AdvisorTriggerVariable.RefusePerUnit:
					{
						return "Mass";
					}
				case AdvisorTriggerVariable.RefusePerArea:
					{
						return "Mass";
					}
				case AdvisorTriggerVariable.RefusePerPerson:
					{
						return "Mass";
					}
				case AdvisorTriggerVariable.CO2Embodied:
					{
						return "Mass";
					}
				case AdvisorTriggerVariable.CO2Emissions:
					{
						return "Mass";
					}
				case AdvisorTriggerVariable.AppraisalNetPosition:
					{
						return "Currency";
					}
				case AdvisorTriggerVariable.AppraisalTotalIncome:
					{
						return "Currency";
					}
				case AdvisorTriggerVariable.AppraisalTotalCost:
					{
						return "Currency";
					}
				case AdvisorTriggerVariable.AppraisalNetPositionPerArea:
					{
						return "CurrencyPerArea";
					}
				case AdvisorTriggerVariable.AppraisalTotalIncomePerArea:
					{
						return "CurrencyPerArea";
					}
				case AdvisorTriggerVariable.AppraisalTotalCostPerArea:
					{
						return "CurrencyPerArea";
					}
				case AdvisorTriggerVariable.AppraisalSale:
					{
						return "Currency";
					}
				case AdvisorTriggerVariable.AppraisalRental:
					{
						return "Currency";
					}
				case AdvisorTriggerVariable.AppraisalIncome:
					{
						return "Currency";
					}
				case AdvisorTriggerVariable.AppraisalCost:
					{
						return "Currency";
					}
				case AdvisorTriggerVariable.AppraisalConstruction:
					{
						return "Currency";
					}
				case AdvisorTriggerVariable.AppraisalNetPresentValue:
					{
						return "Currency";
					}
				case AdvisorTriggerVariable.X:
					{
						return "Length";
					}
				case AdvisorTriggerVariable.Y:
					{
						return "Length";
					}
				case AdvisorTriggerVariable.Z:
					{
						return "Length";
					}
				case AdvisorTriggerVariable.BuildingHeight:
					{
						return "Length";
					}
				case AdvisorTriggerVariable.RoofLevel:
					{
						return "Length";
					}
				case AdvisorTriggerVariable.BuildingVolume:
					{
						return "Volume";
					}
				case AdvisorTriggerVariable.Envelope:
					{
						return "SmallArea";
					}
				case AdvisorTriggerVariable.BlockInteriorArea:
					{
						return "SmallArea";
					}
				case AdvisorTriggerVariable.RouteLength:
					{
						return "Length";
					}
				case AdvisorTriggerVariable.RouteGradient:
					{
						return "Percent";
					}
				case AdvisorTriggerVariable.RouteHeightWidthRatio:
					{
						return "";
					}
				case AdvisorTriggerVariable.RouteEntrancesPerLength:
					{
						return "InverseLength";
					}
					

				// Every variable without a case, including None, the plain counts and
				// EnvelopeToVolume, has no measurement kind.
				default:
					{
						return "";
					}
			}
			
		}

		/// <summary>
		/// True for every variable that is evaluated per block, meaning everything except the four
		/// route variables. None also counts as a block variable.
		/// </summary>
		public static bool isConditionBlock(AdvisorTriggerVariable v)
		{
			return (v != AdvisorTriggerVariable.RouteLength
				      &&
			        v != AdvisorTriggerVariable.RouteHeightWidthRatio
				      &&
			        v != AdvisorTriggerVariable.RouteGradient
				      &&
			        v != AdvisorTriggerVariable.RouteEntrancesPerLength);
			
		}
		
		/// <summary>
		/// Returns the factor that converts one SI unit of the variable into the current display
		/// unit. EnvelopeToVolume has no measurement kind of its own, so its factor is the area
		/// factor divided by the volume factor, which matches an area-over-volume ratio.
		/// </summary>
		public static double GetConversionFactorFromTriggerVariable(AdvisorTriggerVariable v)
		{
			if(v == AdvisorTriggerVariable.EnvelopeToVolume)
			{
				// For example, an area factor of 2 and a volume factor of 4 give 0.5.
				return UnitService.Instance.ConvertFromSI(1.0d, "SmallArea") / UnitService.Instance.ConvertFromSI(1.0d, "Volume");
			}
			
			return UnitService.Instance.ConvertFromSI(1.0d, GetMeasurementStringFromTriggerVariable(v));
		}
		
		/// <summary>
		/// Computes the SI value of a trigger variable for one block. Most cases read precomputed
		/// stats directly. Derived cases divide by footprint, GFA, unit count or population and
		/// return 0 when that divisor is zero or negative, so empty blocks give 0 and not infinity
		/// or NaN. Route variables and None fall to 0.
		/// </summary>
		public static double GetBlockValue(AdvisorTriggerVariable aTriggerVariable, BlockData aBlockData, SettingsData Settings)
		{
			switch (aTriggerVariable)
			{
				case AdvisorTriggerVariable.None:
				{
					return 0;
				}
				case AdvisorTriggerVariable.GFA:
				{
					return aBlockData.Stats.statsGFA;
				}
				case AdvisorTriggerVariable.NFA:
				{
					return aBlockData.Stats.statsNFA;
				}
				case AdvisorTriggerVariable.NoStoreys:
				{
					// Counts basements as storeys. For example, 5 floors and 2 basements give 7.
					return aBlockData.NumberOfFloors + aBlockData.NumberOfBasements;
				}
				case AdvisorTriggerVariable.NoBasements:
				{
					return aBlockData.NumberOfBasements;
				}
				case AdvisorTriggerVariable.FloorAreaRatio:
				{
					// Divides GFA by footprint: 2000 over a 500 footprint gives 4.
					if(aBlockData.Stats.statsFootPrint <= 0)
					{
						return 0;
					}
					else
					{
						return aBlockData.Stats.statsGFA / aBlockData.Stats.statsFootPrint;
					}
				}
				case AdvisorTriggerVariable.UnitFloorArea:
				{
					if(aBlockData.Stats.statsNumberOfUnits <= 0)
					{
						return 0;
					}
					else
					{
						return aBlockData.Stats.statsNFA / aBlockData.Stats.statsNumberOfUnits;
					}
				}
				case AdvisorTriggerVariable.HabRoomDensity:
				{
					if(aBlockData.Stats.statsFootPrint <= 0)
					{
						return 0;
					}
					else
					{
						return aBlockData.Stats.statsHabRooms / aBlockData.Stats.statsFootPrint;
					}
				}
				case AdvisorTriggerVariable.HabRoomNumber:
				{
					return aBlockData.Stats.statsHabRooms;
				}
				case AdvisorTriggerVariable.NoUnits:
				{
					return aBlockData.Stats.statsNumberOfUnits;
				}
				case AdvisorTriggerVariable.NoResUnits:
				{
					return aBlockData.Stats.statsNumberOfResUnits;
				}
				case AdvisorTriggerVariable.Population:
				{
					return aBlockData.Stats.statsPopulation;
				}
				case AdvisorTriggerVariable.ResPopulation:
				{
					return aBlockData.Stats.statsResPopulation;
				}
				case AdvisorTriggerVariable.PopulationDensity:
				{
					if(aBlockData.Stats.statsFootPrint <= 0)
					{
						return 0;
					}
					else
					{
						return aBlockData.Stats.statsPopulation / aBlockData.Stats.statsFootPrint;
					}
				}
				case AdvisorTriggerVariable.NetResDensity:
				{
					if(aBlockData.Stats.statsFootPrint <= 0)
					{
						return 0;
					}
					else
					{
						return aBlockData.Stats.statsNumberOfResUnits / aBlockData.Stats.statsFootPrint;
					}
				}
				case AdvisorTriggerVariable.NoEntrances:
				{
					return aBlockData.Stats.statsEntrances;
				}
				case AdvisorTriggerVariable.PerimeterLength:
				{
					return aBlockData.PerimeterLength;
				}
				case AdvisorTriggerVariable.HouseWidth:
				{
					return aBlockData.AverageHouseWidth;
				}
				case AdvisorTriggerVariable.BlockDepth:
				{
					return aBlockData.Depth;
				}
				case AdvisorTriggerVariable.Parking:
				{
					return aBlockData.Movement.VehicleParking.statsParkingSpaces;
				}
				case AdvisorTriggerVariable.ParkingRequired:
				{
					return aBlockData.Movement.VehicleParking.statsParkingRequired;
				}
				case AdvisorTriggerVariable.ParkingNet:
				{
					// Can be negative. For example, 40 spaces against 50 required gives -10.
					return aBlockData.Movement.VehicleParking.statsParkingSpaces - aBlockData.Movement.VehicleParking.statsParkingRequired;
				}
				case AdvisorTriggerVariable.DailyTrips:
				{
					return aBlockData.Movement.TripGenerationDaily.statsTotalTripNumber;
				}
				case AdvisorTriggerVariable.ElectricityTotal:
				{
					// Multiplies the stored figure by 365 to give the yearly amount shown with
					// "/yr". For example, 10 becomes 3650.
					return 365*aBlockData.Stats.statsResourceUseData.Electrical;
				}
				case AdvisorTriggerVariable.ElectricityPerUnit:
				{
					if(aBlockData.Stats.statsNumberOfUnits <= 0)
					{
						return 0;
					}
					else
					{
						// For example, a stored figure of 10 with 5 units gives 3650 / 5 = 730 per
						// unit.
						return 365*aBlockData.Stats.statsResourceUseData.Electrical / aBlockData.Stats.statsNumberOfUnits;
					}
				}
				case AdvisorTriggerVariable.ElectricityPerArea:
				{
					if(aBlockData.Stats.statsGFA <= 0)
					{
						return 0;
					}
					else
					{
						return 365*aBlockData.Stats.statsResourceUseData.Electrical / aBlockData.Stats.statsGFA;
					}
				}
				case AdvisorTriggerVariable.ElectricityPerPerson:
				{
					if(aBlockData.Stats.statsPopulation <= 0)
					{
						return 0;
					}
					else
					{
						return 365*aBlockData.Stats.statsResourceUseData.Electrical / aBlockData.Stats.statsPopulation;
					}
				}
				case AdvisorTriggerVariable.GasTotal:
				{
					return 365*aBlockData.Stats.statsResourceUseData.Gas;
				}
				case AdvisorTriggerVariable.GasPerUnit:
				{
					if(aBlockData.Stats.statsNumberOfUnits <= 0)
					{
						return 0;
					}
					else
					{
						return 365*aBlockData.Stats.statsResourceUseData.Gas / aBlockData.Stats.statsNumberOfUnits;
					}
				}
				case AdvisorTriggerVariable.GasPerArea:
				{
					if(aBlockData.Stats.statsGFA <= 0)
					{
						return 0;
					}
					else
					{
						return 365*aBlockData.Stats.statsResourceUseData.Gas / aBlockData.Stats.statsGFA;
					}
				}
				case AdvisorTriggerVariable.GasPerPerson:
				{
					if(aBlockData.Stats.statsPopulation <= 0)
					{
						return 0;
					}
					else
					{
						return 365*aBlockData.Stats.statsResourceUseData.Gas / aBlockData.Stats.statsPopulation;
					}
				}
				case AdvisorTriggerVariable.OnsiteTotal:
				{
					return 365 * aBlockData.Stats.statsResourceUseData.OnSite;
				}
				case AdvisorTriggerVariable.OnsitePerUnit:
				{
					if(aBlockData.Stats.statsNumberOfUnits <= 0)
					{
						return 0;
					}
					else
					{
						return 365 * aBlockData.Stats.statsResourceUseData.OnSite / aBlockData.Stats.statsNumberOfUnits;
					}
				}
				case AdvisorTriggerVariable.OnsitePerArea:
				{
					if(aBlockData.Stats.statsGFA <= 0)
					{
						return 0;
					}
					else
					{
						return 365 * aBlockData.Stats.statsResourceUseData.OnSite / aBlockData.Stats.statsGFA;
					}
				}
				case AdvisorTriggerVariable.OnsitePerPerson:
				{
					if(aBlockData.Stats.statsPopulation <= 0)
					{
						return 0;
					}
					else
					{
						return 365 * aBlockData.Stats.statsResourceUseData.OnSite / aBlockData.Stats.statsPopulation;
					}
				}
				case AdvisorTriggerVariable.WaterTotal:
				{
					return 365 * aBlockData.Stats.statsResourceUseData.Water;
				}
				case AdvisorTriggerVariable.WaterPerUnit:
				{
					if(aBlockData.Stats.statsNumberOfUnits <= 0)
					{
						return 0;
					}
					else
					{
						return 365 * aBlockData.Stats.statsResourceUseData.Water / aBlockData.Stats.statsNumberOfUnits;
					}
				}
				case AdvisorTriggerVariable.WaterPerArea:
				{
					if(aBlockData.Stats.statsGFA <= 0)
					{
						return 0;
					}
					else
					{
						return 365 * aBlockData.Stats.statsResourceUseData.Water / aBlockData.Stats.statsGFA;
					}
				}
				case AdvisorTriggerVariable.WaterPerPerson:
				{
					if(aBlockData.Stats.statsPopulation <= 0)
					{
						return 0;
					}
					else
					{
						return 365 * aBlockData.Stats.statsResourceUseData.Water / aBlockData.Stats.statsPopulation;
					}
				}
				case AdvisorTriggerVariable.RefuseTotal:
				{
					return 365 * aBlockData.Stats.statsResourceUseData.Refuse;
				}
				case AdvisorTriggerVariable.RefusePerUnit:
				{
					if(aBlockData.Stats.statsNumberOfUnits <= 0)
					{
						return 0;
					}
					else
					{
						return 365 * aBlockData.Stats.statsResourceUseData.Refuse / aBlockData.Stats.statsNumberOfUnits;
					}
				}
				case AdvisorTriggerVariable.RefusePerArea:
				{
					if(aBlockData.Stats.statsGFA <= 0)
					{
						return 0;
					}
					else
					{
						return 365 * aBlockData.Stats.statsResourceUseData.Refuse / aBlockData.Stats.statsGFA;
					}
				}
				case AdvisorTriggerVariable.RefusePerPerson:
				{
					if(aBlockData.Stats.statsPopulation <= 0)
					{
						return 0;
					}
					else
					{
						return 365 * aBlockData.Stats.statsResourceUseData.Refuse / aBlockData.Stats.statsPopulation;
					}
				}
				case AdvisorTriggerVariable.CO2Embodied:
				{
					return aBlockData.Stats.statsEmbodiedCO2;
				}
				case AdvisorTriggerVariable.CO2Emissions:
				{
					return aBlockData.Stats.statsCO2Emissions;
				}
				case AdvisorTriggerVariable.AppraisalNetPosition:
				{
					// Adds the four income kinds and subtracts the two cost kinds. For example,
					// incomes of 100+50+30+20 and costs of 80+60 give 60.
					return (aBlockData.CostsValues.statTotalIncome + aBlockData.CostsValues.statTotalSale
					        + aBlockData.CostsValues.statTotalRental + aBlockData.CostsValues.statTotalCapitalized
					        - aBlockData.CostsValues.statTotalCost - aBlockData.CostsValues.statTotalConstruction);
				}
				case AdvisorTriggerVariable.AppraisalTotalIncome:
				{
					return (aBlockData.CostsValues.statTotalIncome + aBlockData.CostsValues.statTotalSale + aBlockData.CostsValues.statTotalRental + aBlockData.CostsValues.statTotalCapitalized);
				}
				case AdvisorTriggerVariable.AppraisalTotalCost:
				{
					return (aBlockData.CostsValues.statTotalCost + aBlockData.CostsValues.statTotalConstruction);
				}
				case AdvisorTriggerVariable.AppraisalNetPositionPerArea:
				{
					if(aBlockData.Stats.statsFootPrint <= 0)
					{
						return 0;
					}
					else
					{
						return (aBlockData.CostsValues.statTotalIncome + aBlockData.CostsValues.statTotalSale
					        + aBlockData.CostsValues.statTotalRental + aBlockData.CostsValues.statTotalCapitalized
					        - aBlockData.CostsValues.statTotalCost - aBlockData.CostsValues.statTotalConstruction) / aBlockData.Stats.statsFootPrint;
					}
				}
				case AdvisorTriggerVariable.AppraisalTotalIncomePerArea:
				{
					if(aBlockData.Stats.statsFootPrint <= 0)
					{
						return 0;
					}
					else
					{
						return (aBlockData.CostsValues.statTotalIncome + aBlockData.CostsValues.statTotalSale + aBlockData.CostsValues.statTotalRental + aBlockData.CostsValues.statTotalCapitalized) / aBlockData.Stats.statsFootPrint;
					}
				}
				case AdvisorTriggerVariable.AppraisalTotalCostPerArea:
				{
					if(aBlockData.Stats.statsFootPrint <= 0)
					{
						return 0;
					}
					else
					{
						return (aBlockData.CostsValues.statTotalCost + aBlockData.CostsValues.statTotalConstruction) / aBlockData.Stats.statsFootPrint;
					}
				}
				case AdvisorTriggerVariable.AppraisalSale:
				{
					return aBlockData.CostsValues.statTotalSale;
				}
				case AdvisorTriggerVariable.AppraisalRental:
				{
					return aBlockData.CostsValues.statTotalRental;
				}
				case AdvisorTriggerVariable.AppraisalIncome:
				{
					return aBlockData.CostsValues.statTotalIncome;
				}
				case AdvisorTriggerVariable.AppraisalCost:
				{
					return aBlockData.CostsValues.statTotalCost;
				}
				case AdvisorTriggerVariable.AppraisalConstruction:
				{
					return aBlockData.CostsValues.statTotalConstruction;
				}
				case AdvisorTriggerVariable.AppraisalNetPresentValue:
				{
					// Same formula as the net position, but built from the present-value fields.
					return (aBlockData.CostsValues.statTotalPresentIncome + aBlockData.CostsValues.statTotalPresentSale
					        + aBlockData.CostsValues.statTotalPresentRental + aBlockData.CostsValues.statTotalPresentCapitalized
					        - aBlockData.CostsValues.statTotalPresentCost - aBlockData.CostsValues.statTotalPresentConstruction);
				}
				case AdvisorTriggerVariable.X:
				{
					// X and Y are the block centroid converted from global to local coordinates
					// through the project settings.
					return Settings.CoordinateSettings.GetLocalCoordinatesFromGlobal(aBlockData.Centroid,true).X;
				}
				case AdvisorTriggerVariable.Y:
				{
					return Settings.CoordinateSettings.GetLocalCoordinatesFromGlobal(aBlockData.Centroid,true).Y;
				}
				case AdvisorTriggerVariable.Z:
				{
					// Adds the base height of floor 0 to the centroid's local Z.
					return Settings.CoordinateSettings.GetLocalCoordinatesFromGlobal(aBlockData.Centroid,true).Z + aBlockData.GetIndexedFloorBaseHeight(0);
				}
				case AdvisorTriggerVariable.BuildingHeight:
				{
					// Height is measured only for the three building-like block types; every other
					// type gives 0.
					if(aBlockData.Type == BlockData.BlockTypes.Building||aBlockData.Type == BlockData.BlockTypes.PerimeterMixedUse||aBlockData.Type == BlockData.BlockTypes.PerimeterTerraced)
					{
					
						if(aBlockData.NumberOfFloors <= 0)
						{
							return 0;
						}
						else
						{
							// Measures from the base of floor 0 to the top of the last floor. For
							// example, a last-floor top of 18 and a floor-0 base of 3 give 15.
							return aBlockData.GetIndexedFloorTopHeight(aBlockData.NumberOfFloors - 1) - aBlockData.GetIndexedFloorBaseHeight(0);
						}
					}
						
					
					return 0;
				}
				case AdvisorTriggerVariable.RoofLevel:
				{
					if(aBlockData.Type == BlockData.BlockTypes.Building||aBlockData.Type == BlockData.BlockTypes.PerimeterMixedUse||aBlockData.Type == BlockData.BlockTypes.PerimeterTerraced)
					{					
						return aBlockData.GetIndexedFloorTopHeight(aBlockData.NumberOfFloors - 1);
					}
					
					
					return 0;
				}
				case AdvisorTriggerVariable.BuildingVolume:
				{
					return aBlockData.Stats.statsVolume;
				}
				case AdvisorTriggerVariable.Envelope:
				{
					return aBlockData.Stats.statsEnvelope;
				}
				case AdvisorTriggerVariable.BlockInteriorArea:
				{
					// Only the two perimeter block types have an interior area; other types return
					// 0.
					if(aBlockData.Type != BlockData.BlockTypes.PerimeterMixedUse&&aBlockData.Type != BlockData.BlockTypes.PerimeterTerraced)
					{
						return 0;
					}
					
					double inArea = 0;
					if(aBlockData.InsideCornerPointsArray != null)
					{
						for(int i = 0;i <= aBlockData.InsideCornerPointsArray.Length - 1;i++)
						{
							// Rings with fewer than three points enclose no area and are skipped.
							if(aBlockData.InsideCornerPointsArray[i].Length > 2)
							{
								// The absolute value makes each ring count as a positive area
								// whichever sign AreaXY returns for it. For example, rings of -120
								// and 80 give 200.
								inArea += System.Math.Abs(AreasVolumes.AreaXY(aBlockData.InsideCornerPointsArray[i]));
							}
						}
						
					}
					
					return inArea;
				}
				case AdvisorTriggerVariable.EnvelopeToVolume:
				{
					// Defined only for the building-like types with a positive volume; anything
					// else returns 0 instead of dividing.
					if((aBlockData.Type != BlockData.BlockTypes.Building && aBlockData.Type != BlockData.BlockTypes.PerimeterMixedUse && aBlockData.Type != BlockData.BlockTypes.PerimeterTerraced) ||
					   aBlockData.Stats.statsVolume <= 0)
					{
						return 0;
					}
					
					return aBlockData.Stats.statsEnvelope / aBlockData.Stats.statsVolume;
				}
				default:
				{
					return 0;
				}
			}
			
		}

        /// <summary>
        /// Builds the sentence shown for this condition from its label, its threshold converted out
        /// of SI, and its unit symbol.
        /// </summary>
        public string GetDescription()
		{
			
			// Multiplies the SI threshold by the factor for the variable's measurement kind. With
			// a factor of 2, a TriggerValue of 12.34 becomes 24.68, which the "0.#" format shows
			// as "24.7".
			double Threshold = TriggerValue * UnitService.Instance.ConvertFromSI(1.0d, GetMeasurementStringFromTriggerVariable(TriggerVariable));
			string tVar = GetUnitSymbolStringFromTriggerVariable(TriggerVariable);
			string descString = AdvisorTriggerVariableToString(TriggerVariable);
			
			// For example, with isMax set the result reads "Gross Floor Area is greater than 24.7"
			// followed by the symbol.
			if(isMax)
			{
			    descString = descString + " is greater than " + Threshold.ToString("0.#") + " " + tVar;
			}
			else
			{
			    descString = descString + " is less than " + Threshold.ToString("0.#") + " " + tVar;
			}
			
			return descString;
		}

		/// <summary>
		/// Computes the value of a route trigger variable for one route; mainData is passed only to
		/// the height-to-width calculation. The unit text that the route methods return is
		/// discarded.
		/// </summary>
		public static double GetRouteValue(AdvisorTriggerVariable aTriggerVariable, RouteData routeData, MainDataStructure mainData)
		{
			double tempLength;
			double tempEntrances;
			string unit;
			switch (aTriggerVariable)
			{
				case AdvisorTriggerVariable.RouteLength:
				{
					return routeData.GetLength();
				}
				case AdvisorTriggerVariable.RouteGradient:
				{
					return routeData.GetMaximumGradient(out unit);
				}
				case AdvisorTriggerVariable.RouteHeightWidthRatio:
				{
					return routeData.GetHeightToWidthRatio(mainData, out unit);
				}
				case AdvisorTriggerVariable.RouteEntrancesPerLength:
				{
					tempLength = routeData.GetLength();
					// A zero or negative length returns 0 instead of dividing.
					if(tempLength <= 0)
					{
						return 0;
					}
					else
					{
						return (double)(routeData.GetNumberOfEntrances(out tempEntrances) / tempLength);
					}
				}
				// Block variables and None give 0 for routes.
				default:
				{
					return 0;
				}
			}
		}
		#endregion
	}
}
