/*
 * Holds one subdivision node: an ID, a current and an original position, and selection and
 * perimeter flags. Save and Load persist only the ID, Position and isPerimeter.
 */
using SharpDX;

namespace TorraVia.DataStructures.Subdiv
{
    public class SubdivNode
    {
        public long ID;
        public Vector3 Position;
        public Vector3 OriginalPosition;
        public bool isHighlighted;
        public bool isPerimeter;
        public bool isPerimeterCustom;
        public bool isSelected;


        /// <summary>
        /// Copies every field except isSelected, which keeps its value on toNode.
        /// </summary>
        public static void Copy(SubdivNode fromNode, SubdivNode toNode)
        {
            toNode.ID = fromNode.ID;
            toNode.Position = fromNode.Position;
            toNode.OriginalPosition = fromNode.OriginalPosition;
            toNode.isHighlighted = fromNode.isHighlighted;
            toNode.isPerimeter = fromNode.isPerimeter;
            toNode.isPerimeterCustom = fromNode.isPerimeterCustom;

        }
        public void Save(System.Xml.XmlTextWriter writer)
        {

            writer.WriteStartElement("SubdivNode");
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("isPerimeter", isPerimeter.ToString());
            Utils.XML.SaveXML("Position", Position, writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// OriginalPosition and isPerimeterCustom are not read here and keep their existing values.
        /// </summary>
        public void Load(System.Xml.XmlReader reader)
        {
            ID = long.Parse(reader["ID"]);
            Position = Utils.XML.LoadXMLVector("Position", reader);
            isPerimeter = bool.Parse(reader["isPerimeter"]);
        }


    }
}
