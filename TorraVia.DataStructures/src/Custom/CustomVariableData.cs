/*
 * Holds one custom variable value, linked to its description through IDdescription. There are
 * three backing fields, one each for text, true/false and number, and VariableDataType picks the
 * one that Value, SetValueFromString, GetStringValue and Save use. The others keep whatever they
 * last held. Save writes one element whose statDescriptionName is looked up fresh from
 * CustomData.Instance.UserCustomVariables. Load reads the single Value attribute into all three
 * fields, so the type must be set afterwards by whoever loads it.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using TorraVia.Utils;

namespace TorraVia.DataStructures.Custom
{
    public class CustomVariableData
    {
        /// <summary>
        /// Changing this later does not convert the stored value; it only switches which backing
        /// field is read.
        /// </summary>
        public CustomVariableDesciptionData.CustomDataTypes VariableDataType;
        public long IDdescription;
        public string StringValue { get { return l_StringValue; } }
        public bool BoolValue { get { return l_BoolValue; } }
        public double DoubleValue { get { return l_DoubleValue; } }

        /// <summary>
        /// Until a value is set, these defaults give "", "False" or "0" from GetStringValue.
        /// </summary>
        private string l_StringValue = "";
        private bool l_BoolValue = false;
        private double l_DoubleValue = 0;
        /// <summary>
        /// Filled by Load and by the collection's update, but Save ignores this field and writes
        /// the name of the matching description instead.
        /// </summary>
        public string statDescriptionName;

        /// <summary>
        /// Copies the private fields directly, all three of them whatever the type, so the copy
        /// also keeps the values of the fields not in use.
        /// </summary>
        public static void Copy(CustomVariableData fromCustomVariableData, CustomVariableData toCustomVariableData)
        {
            toCustomVariableData.VariableDataType = fromCustomVariableData.VariableDataType;
            toCustomVariableData.IDdescription = fromCustomVariableData.IDdescription;
            toCustomVariableData.l_BoolValue = fromCustomVariableData.l_BoolValue;
            toCustomVariableData.l_StringValue = fromCustomVariableData.l_StringValue;
            toCustomVariableData.l_DoubleValue = fromCustomVariableData.l_DoubleValue;
            toCustomVariableData.statDescriptionName = fromCustomVariableData.statDescriptionName;
        }

        public CustomVariableData(CustomVariableDesciptionData.CustomDataTypes aVariableDataType, long aIDdescription)
        {
            IDdescription = aIDdescription;
            VariableDataType = aVariableDataType;
        }

        /// <summary>
        /// Unboxes with a cast, so the boxed type must match exactly: a boxed int 5 given to a
        /// Double variable throws InvalidCastException.
        /// </summary>
        public object Value
        {
            set
            {
                if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.Double) l_DoubleValue = (double)value;
                // A multiple choice variable stores its chosen entry as plain text.
                if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.String || VariableDataType == CustomVariableDesciptionData.CustomDataTypes.StringArray) l_StringValue = (string)value;
                if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.Bool) l_BoolValue = (bool)value;
            }
        }

        public void SetValueFromString(string s)
        {
            // Double.Parse uses the current culture; "abc" or null falls into the catch and stores
            // 0.
            if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.Double) { try { l_DoubleValue = Double.Parse(s); } catch { l_DoubleValue = 0; } }
            if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.String || VariableDataType == CustomVariableDesciptionData.CustomDataTypes.StringArray) l_StringValue = s;
            // Boolean.Parse accepts "true" or "False" in any case; any other text stores false.
            if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.Bool) { try { l_BoolValue = Boolean.Parse(s); } catch { l_BoolValue = false; } }
        }
        public string GetStringValue()
        {
            // Gives at most seven decimals with no trailing zeros: 2.50 gives "2.5" and
            // 1.123456789 gives "1.1234568".
            if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.Double) return l_DoubleValue.ToString("0.#######");
            if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.String || VariableDataType == CustomVariableDesciptionData.CustomDataTypes.StringArray) return l_StringValue;
            if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.Bool) return l_BoolValue.ToString();
            // Reached only for a value outside the four enum members.
            return "";
        }
        /// <summary>
        /// "CustomVariableData" is the element name that CustomVariableDataCollection.Load looks
        /// for.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer)
        {
            Save(writer, "CustomVariableData");
        }
        public void Save(System.Xml.XmlTextWriter writer, String NodeTitle)
        {
            writer.WriteStartElement(NodeTitle);
            writer.WriteAttributeString("IDdescription", IDdescription.ToString());

            if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.Double)
            {
                // Uses the default ToString, not the seven-decimal format of GetStringValue.
                writer.WriteAttributeString("Value", l_DoubleValue.ToString());
            }
            if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.String || VariableDataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
            {
                // A null text value writes no Value attribute at all.
                if (l_StringValue != null)
                {
                    writer.WriteAttributeString("Value", l_StringValue);
                }
            }
            if (VariableDataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
            {
                writer.WriteAttributeString("Value", l_BoolValue.ToString());
            }

            // With no matching description, an empty name is written.
            if (CustomData.Instance.UserCustomVariables.GetCustomVariableDesciptionDataFromID(IDdescription) != null)
            {
                writer.WriteAttributeString("statDescriptionName", CustomData.Instance.UserCustomVariables.GetCustomVariableDesciptionDataFromID(IDdescription).Name);
            }
            else
            {
                writer.WriteAttributeString("statDescriptionName", "");
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Loads a custom variable from an XML file in a subtree
        /// </summary>
        /// <param name="reader">the xml reader</param>
        public void Load(System.Xml.XmlReader reader)
        {
            // If IDdescription is missing or not a number, long.Parse throws at once and the
            // remaining fields keep their previous values.
            try
            {
                IDdescription = long.Parse(reader["IDdescription"]);
                l_StringValue = reader["Value"];
                l_DoubleValue = XML.LoadDouble("Value", 0, reader);
                l_BoolValue = XML.LoadBool("Value", false, reader);
                statDescriptionName = reader["statDescriptionName"];
            }
            catch { }
        }
    }
}
