/*
 * Holds thirteen numeric environmental settings: three recycle fractions, five CO2 factors and
 * five further trip and per-resident figures. Copy transfers them field by field. Save and Load
 * map each field to an attribute of a SettingsEnvironmentalData element under the field's own
 * name, so a new field has to be added to all three methods.
 */
using System.Xml;

namespace TorraVia.DataStructures.Settings
{
    public class SettingsEnvironmentalData
    {
        /// <summary>
        /// No field in this class is range-checked; whatever is assigned or parsed is kept as it
        /// is.
        /// </summary>
        public double RecycleFractionResidential;
        public double RecycleFractionBusiness;
        public double RecycleFractionOther;

        /// <summary>
        /// The five CO2 factors, saved and loaded next to the recycle fractions under matching
        /// attribute names.
        /// </summary>
        public double EnviroCO2Electricity;
        public double EnviroCO2Gas;
        public double EnviroCO2Other;
        public double EnviroCO2Unrecycled;
        public double EnviroCO2Recycled;

        /// <summary>
        /// The last five figures, persisted the same way as the rest.
        /// </summary>
        public double EnviroAverageTripLength;
        public double EnviroCO2PerTripLength;
        public double EnviroCO2PerResPerson;
        public double EnviroCO2PerResUnit;
        public double EnviroCO2AdditionalPerYear;

        /// <summary>
        /// A plain value copy. Every field is a double, so afterwards the target shares nothing
        /// with the source.
        /// </summary>
        public static void Copy(SettingsEnvironmentalData fromSettingsEnvironmentalData, SettingsEnvironmentalData toSettingsEnvironmentalData)
        {
            toSettingsEnvironmentalData.RecycleFractionResidential = fromSettingsEnvironmentalData.RecycleFractionResidential;
            toSettingsEnvironmentalData.RecycleFractionBusiness = fromSettingsEnvironmentalData.RecycleFractionBusiness;
            toSettingsEnvironmentalData.RecycleFractionOther = fromSettingsEnvironmentalData.RecycleFractionOther;

            toSettingsEnvironmentalData.EnviroCO2Electricity = fromSettingsEnvironmentalData.EnviroCO2Electricity;
            toSettingsEnvironmentalData.EnviroCO2Gas = fromSettingsEnvironmentalData.EnviroCO2Gas;
            toSettingsEnvironmentalData.EnviroCO2Other = fromSettingsEnvironmentalData.EnviroCO2Other;
            toSettingsEnvironmentalData.EnviroCO2Unrecycled = fromSettingsEnvironmentalData.EnviroCO2Unrecycled;
            toSettingsEnvironmentalData.EnviroCO2Recycled = fromSettingsEnvironmentalData.EnviroCO2Recycled;

            toSettingsEnvironmentalData.EnviroAverageTripLength = fromSettingsEnvironmentalData.EnviroAverageTripLength;
            toSettingsEnvironmentalData.EnviroCO2PerTripLength = fromSettingsEnvironmentalData.EnviroCO2PerTripLength;
            toSettingsEnvironmentalData.EnviroCO2PerResPerson = fromSettingsEnvironmentalData.EnviroCO2PerResPerson;
            toSettingsEnvironmentalData.EnviroCO2PerResUnit = fromSettingsEnvironmentalData.EnviroCO2PerResUnit;
            toSettingsEnvironmentalData.EnviroCO2AdditionalPerYear = fromSettingsEnvironmentalData.EnviroCO2AdditionalPerYear;
        }

        /// <summary>
        /// Each double is written with ToString under the thread's current culture. A value such as
        /// 0.25 therefore gets that culture's decimal separator and must be loaded under the same
        /// culture.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("SettingsEnvironmentalData");

            writer.WriteAttributeString("RecycleFractionResidential", RecycleFractionResidential.ToString());
            writer.WriteAttributeString("RecycleFractionBusiness", RecycleFractionBusiness.ToString());
            writer.WriteAttributeString("RecycleFractionOther", RecycleFractionOther.ToString());

            writer.WriteAttributeString("EnviroCO2Electricity", EnviroCO2Electricity.ToString());
            writer.WriteAttributeString("EnviroCO2Gas", EnviroCO2Gas.ToString());
            writer.WriteAttributeString("EnviroCO2Other", EnviroCO2Other.ToString());
            writer.WriteAttributeString("EnviroCO2Unrecycled", EnviroCO2Unrecycled.ToString());
            writer.WriteAttributeString("EnviroCO2Recycled", EnviroCO2Recycled.ToString());

            writer.WriteAttributeString("EnviroAverageTripLength", EnviroAverageTripLength.ToString());
            writer.WriteAttributeString("EnviroCO2PerTripLength", EnviroCO2PerTripLength.ToString());
            writer.WriteAttributeString("EnviroCO2PerResPerson", EnviroCO2PerResPerson.ToString());
            writer.WriteAttributeString("EnviroCO2PerResUnit", EnviroCO2PerResUnit.ToString());
            writer.WriteAttributeString("EnviroCO2AdditionalPerYear", EnviroCO2AdditionalPerYear.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// No exception is caught here. A missing attribute yields null, double.Parse(null) throws,
        /// and the exception reaches the caller; fields parsed before it keep their new values and
        /// the rest stay unchanged.
        /// </summary>
        public void Load(XmlReader reader)
        {
            RecycleFractionResidential = double.Parse(reader["RecycleFractionResidential"]);
            RecycleFractionBusiness = double.Parse(reader["RecycleFractionBusiness"]);
            RecycleFractionOther = double.Parse(reader["RecycleFractionOther"]);

            EnviroCO2Electricity = double.Parse(reader["EnviroCO2Electricity"]);
            EnviroCO2Gas = double.Parse(reader["EnviroCO2Gas"]);
            EnviroCO2Other = double.Parse(reader["EnviroCO2Other"]);
            EnviroCO2Unrecycled = double.Parse(reader["EnviroCO2Unrecycled"]);
            EnviroCO2Recycled = double.Parse(reader["EnviroCO2Recycled"]);

            // Parse failures in this group reach the caller in the same way as those above.
            EnviroAverageTripLength = double.Parse(reader["EnviroAverageTripLength"]);
            EnviroCO2PerTripLength = double.Parse(reader["EnviroCO2PerTripLength"]);
            EnviroCO2PerResPerson = double.Parse(reader["EnviroCO2PerResPerson"]);
            EnviroCO2PerResUnit = double.Parse(reader["EnviroCO2PerResUnit"]);
            EnviroCO2AdditionalPerYear = double.Parse(reader["EnviroCO2AdditionalPerYear"]);
        }
    }
}
