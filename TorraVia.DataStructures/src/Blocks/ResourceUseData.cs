using System;
using System.Xml;
using TorraVia.Utils;

namespace TorraVia.DataStructures.Blocks
{
    /// <summary>
    /// Daily resource use of a floor or block: a total, or a rate per person, per area or per unit.
    /// </summary>
    public class ResourceUseData
    {
        public enum ResourceUseDataType { Total, PerPerson, PerArea, PerUnit }

        public ResourceUseDataType Type;
        public float Electrical, Gas, Water, Refuse, OnSite, Other, OtherEnergyGeneration;

        public ResourceUseData() : this(ResourceUseDataType.Total) { }
        public ResourceUseData(ResourceUseDataType aType)
        {
            Type = aType;
        }

        public void Add(ResourceUseData other)
        {
            Electrical += other.Electrical;
            Gas += other.Gas;
            Water += other.Water;
            Refuse += other.Refuse;
            OnSite += other.OnSite;
            Other += other.Other;
            OtherEnergyGeneration += other.OtherEnergyGeneration;
        }

        /// <summary>
        /// Copies the values; the target keeps its own Type.
        /// </summary>
        public static void CopyResourceUseData(ResourceUseData from, ResourceUseData to)
        {
            CopyAndScaleResourceUseData(from, to, 1.0);
        }

        public static void CopyAndScaleResourceUseData(ResourceUseData from, ResourceUseData to, double factor)
        {
            to.Electrical = (float)(from.Electrical * factor);
            to.Gas = (float)(from.Gas * factor);
            to.Water = (float)(from.Water * factor);
            to.Refuse = (float)(from.Refuse * factor);
            to.OnSite = (float)(from.OnSite * factor);
            to.Other = (float)(from.Other * factor);
            to.OtherEnergyGeneration = (float)(from.OtherEnergyGeneration * factor);
        }

        /// <summary>
        /// Total use of a floor, or of the block itself when floor is null: the defaults for the land
        /// use when the floor takes them, else the set chosen by ResourceUseType scaled to a total.
        /// </summary>
        public static ResourceUseData GetTotalResourceUse(DefaultsData defaults, BlockData block, FloorData floor)
        {
            FloorData aFloor = floor ?? block.FloorDataBlock;
            if (aFloor.isResourceUseDefault)
                return defaults.GetDefaultTotalResourceUse(block, floor);

            ResourceUseData result = new ResourceUseData(ResourceUseDataType.Total);
            double unused;
            switch (aFloor.ResourceUseType)
            {
                case ResourceUseDataType.PerArea:
                    CopyAndScaleResourceUseData(aFloor.ResourcePerArea, result, floor == null ? block.GFA : floor.GFA);
                    break;
                case ResourceUseDataType.PerPerson:
                    CopyAndScaleResourceUseData(aFloor.ResourcePerPerson, result, floor == null ? block.GetPopulation(defaults, out unused) : floor.GetPopulation(defaults, out unused));
                    break;
                case ResourceUseDataType.PerUnit:
                    CopyAndScaleResourceUseData(aFloor.ResourcePerUnit, result, floor == null ? block.GetNumberOfUnits(out unused) : floor.NumberOfUnits);
                    break;
                default:
                    CopyResourceUseData(aFloor.ResourceTotal, result);
                    break;
            }
            return result;
        }

        public static void UpdateFloorResourceUse(FloorData floor, double occupancy)
        {
            UpdateFloorResourceUse(floor, floor.GetResourceUseData(), occupancy);
        }

        /// <summary>
        /// Sets the floor's total from basis, then rederives the three rate sets from that total
        /// (each only where its divisor is above zero).
        /// </summary>
        public static void UpdateFloorResourceUse(FloorData floor, ResourceUseData basis, double occupancy)
        {
            double factor = 1.0;
            if (basis.Type == ResourceUseDataType.PerArea) factor = floor.GFA;
            if (basis.Type == ResourceUseDataType.PerPerson) factor = occupancy;
            if (basis.Type == ResourceUseDataType.PerUnit) factor = floor.NumberOfUnits;
            CopyAndScaleResourceUseData(basis, floor.ResourceTotal, factor);

            if (floor.GFA > 0) CopyAndScaleResourceUseData(floor.ResourceTotal, floor.ResourcePerArea, 1.0 / floor.GFA);
            if (occupancy > 0) CopyAndScaleResourceUseData(floor.ResourceTotal, floor.ResourcePerPerson, 1.0 / occupancy);
            if (floor.NumberOfUnits > 0) CopyAndScaleResourceUseData(floor.ResourceTotal, floor.ResourcePerUnit, 1.0 / floor.NumberOfUnits);
        }

        /// <summary>
        /// Inverse of Enum.GetName; an unknown or missing name gives Total.
        /// </summary>
        public static ResourceUseDataType StringToResourceUseDataType(string name)
        {
            foreach (ResourceUseDataType t in Enum.GetValues(typeof(ResourceUseDataType)))
            {
                if (Enum.GetName(typeof(ResourceUseDataType), t) == name) return t;
            }
            return ResourceUseDataType.Total;
        }

        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("ResourceUseData");
            writer.WriteAttributeString("Type", Enum.GetName(typeof(ResourceUseDataType), Type));
            writer.WriteAttributeString("Electrical", Electrical.ToString());
            writer.WriteAttributeString("Gas", Gas.ToString());
            writer.WriteAttributeString("Water", Water.ToString());
            writer.WriteAttributeString("Refuse", Refuse.ToString());
            writer.WriteAttributeString("OnSite", OnSite.ToString());
            writer.WriteAttributeString("Other", Other.ToString());
            writer.WriteAttributeString("OtherEnergyGeneration", OtherEnergyGeneration.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the attributes of the current element only; the reader is not moved.
        /// </summary>
        public void Load(XmlReader reader)
        {
            Type = StringToResourceUseDataType(reader["Type"]);
            Electrical = (float)XML.LoadDouble("Electrical", 0.0, reader);
            Gas = (float)XML.LoadDouble("Gas", 0.0, reader);
            Water = (float)XML.LoadDouble("Water", 0.0, reader);
            Refuse = (float)XML.LoadDouble("Refuse", 0.0, reader);
            OnSite = (float)XML.LoadDouble("OnSite", 0.0, reader);
            Other = (float)XML.LoadDouble("Other", 0.0, reader);
            OtherEnergyGeneration = (float)XML.LoadDouble("OtherEnergyGeneration", 0.0, reader);
        }
    }
}
