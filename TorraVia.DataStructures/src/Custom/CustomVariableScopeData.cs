/*
 * Holds seven flags that say which kinds of object a custom variable applies to: nodes, routes,
 * blocks, floors, city items, groups and phases. Every flag starts as true. Reset, Copy and
 * Save/Load handle all seven together. Load falls back to true for any attribute that is missing
 * or not a valid bool.
 */
namespace TorraVia.DataStructures.Custom
{
    public class CustomVariableScopeData
    {
        bool isAppliesToNodes = true;
        bool isAppliesToRoutes = true;
        bool isAppliesToBlocks = true;
        bool isAppliesToFloors = true;
        bool isAppliesToCityItems = true;
        bool isAppliesToGroups = true;
        bool isAppliesToPhases = true;


        public bool IsAppliesToNodes
        {
            get { return isAppliesToNodes; }
            set { isAppliesToNodes = value; }
        }
        public bool IsAppliesToRoutes
        {
            get { return isAppliesToRoutes; }
            set { isAppliesToRoutes = value; }
        }
        public bool IsAppliesToBlocks
        {
            get { return isAppliesToBlocks; }
            set { isAppliesToBlocks = value; }
        }
        public bool IsAppliesToFloors
        {
            get { return isAppliesToFloors; }
            set { isAppliesToFloors = value; }
        }
        public bool IsAppliesToCityItems
        {
            get { return isAppliesToCityItems; }
            set { isAppliesToCityItems = value; }
        }
        public bool IsAppliesToGroups
        {
            get { return isAppliesToGroups; }
            set { isAppliesToGroups = value; }
        }
        public bool IsAppliesToPhases
        {
            get { return isAppliesToPhases; }
            set { isAppliesToPhases = value; }
        }

        /// <summary>
        /// Resets all to true
        /// </summary>
        public void Reset()
        {
            Reset(true);
        }
        /// <summary>
        /// Sets all seven flags to the given value. A new flag must be added here, in Copy, in Save
        /// and in Load.
        /// </summary>
        public void Reset(bool defaultValue)
        {
            isAppliesToNodes = defaultValue;
            isAppliesToRoutes = defaultValue;
            isAppliesToBlocks = defaultValue;
            isAppliesToFloors = defaultValue;
            isAppliesToCityItems = defaultValue;
            isAppliesToGroups = defaultValue;
            isAppliesToPhases = defaultValue;
        }
        /// <summary>
        /// Copies through the properties. Neither argument may be null.
        /// </summary>
        public static void Copy(CustomVariableScopeData fromCustomVariableScopeData, CustomVariableScopeData toCustomVariableScopeData)        
        {
            toCustomVariableScopeData.IsAppliesToNodes = fromCustomVariableScopeData.IsAppliesToNodes;
            toCustomVariableScopeData.IsAppliesToRoutes = fromCustomVariableScopeData.IsAppliesToRoutes;
            toCustomVariableScopeData.IsAppliesToBlocks = fromCustomVariableScopeData.IsAppliesToBlocks;
            toCustomVariableScopeData.IsAppliesToFloors = fromCustomVariableScopeData.IsAppliesToFloors;
            toCustomVariableScopeData.IsAppliesToCityItems = fromCustomVariableScopeData.IsAppliesToCityItems;
            toCustomVariableScopeData.IsAppliesToGroups = fromCustomVariableScopeData.IsAppliesToGroups;
            toCustomVariableScopeData.IsAppliesToPhases = fromCustomVariableScopeData.IsAppliesToPhases;
        }
        /// <summary>
        /// Writes bool.ToString(), which gives True or False; bool.Parse reads those back without
        /// regard to case.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("CustomVariableScopeData");
            writer.WriteAttributeString("IsAppliesToNodes", isAppliesToNodes.ToString());
            writer.WriteAttributeString("IsAppliesToRoutes", isAppliesToRoutes.ToString());
            writer.WriteAttributeString("IsAppliesToBlocks", isAppliesToBlocks.ToString());
            writer.WriteAttributeString("IsAppliesToFloors", isAppliesToFloors.ToString());
            writer.WriteAttributeString("IsAppliesToCityItems", isAppliesToCityItems.ToString());
            writer.WriteAttributeString("IsAppliesToGroups", isAppliesToGroups.ToString());
            writer.WriteAttributeString("IsAppliesToPhases", isAppliesToPhases.ToString());
            writer.WriteEndElement();
        }
        /// <summary>
        /// Each flag is parsed in its own try block, so one bad or missing attribute does not
        /// affect the others. A missing attribute makes bool.Parse receive null and throw, and the
        /// catch then sets true. Files that lack this element's attributes therefore load with
        /// every flag set.
        /// </summary>
        public void Load(System.Xml.XmlReader reader)
        {
            try { isAppliesToNodes = bool.Parse(reader["IsAppliesToNodes"]); }
            catch { isAppliesToNodes = true; }
            try { isAppliesToRoutes = bool.Parse(reader["IsAppliesToRoutes"]);  }
            catch { isAppliesToRoutes = true; }
            try { isAppliesToBlocks = bool.Parse(reader["IsAppliesToBlocks"]); }
            catch { isAppliesToBlocks = true; }
            try { isAppliesToFloors = bool.Parse(reader["IsAppliesToFloors"]); }
            catch { isAppliesToFloors = true; }
            try { isAppliesToCityItems = bool.Parse(reader["IsAppliesToCityItems"]); }
            catch { isAppliesToCityItems = true; }
            try { isAppliesToGroups = bool.Parse(reader["IsAppliesToGroups"]); }
            catch { isAppliesToGroups = true; }
            try { isAppliesToPhases = bool.Parse(reader["IsAppliesToPhases"]); }
            catch { isAppliesToPhases = true; }

        }
    }
    
}
