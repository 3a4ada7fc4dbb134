/*
 * Holds the settings for one side of a route: building offset, colour and shading, entrance count,
 * a block-depth override, a block link and building statistics. Copy moves every field, with a
 * flag to keep the target's blockID. Save writes settings as attributes of one element, and Load
 * reads them back by name, falling back to a default for each missing or unparsable value.
 */
using System;
using System.Xml;
using TorraVia.DataStructures.RouteObjects;
using System.Drawing;

namespace TorraVia.DataStructures.Routes
{
    public class RouteSideData
    {
        //Building Properties
        public float buildingOffset;
        public Color buildingColor = Color.White;
        public string buildingShading = "Solid";

        //Density
        public double entrances;
        /// <summary>
        /// Whether entrances is a total for the side rather than some other measure; Load defaults
        /// it to true.
        /// </summary>
        public bool isEntranceTotal = true;

        //Misc
        public bool isHideRouteObjects;

        //Override Building Depth
        public bool isOverrideBlockDepth;
        /// <summary>
        /// Used only when isOverrideBlockDepth is set; Load falls back to 10 when the attribute is
        /// missing or bad.
        /// </summary>
        public float overrideBlockDepth = 20;
        /// <summary>
        /// -1 means no block; Copy can leave the target's value in place.
        /// </summary>
        public long blockID = -1;

        //Statistics
        public float statBuildingDepth;
        public float statBuildingHeight;
        public string statBuildingName = "";

        public static void Copy(RouteSideData fromRouteSide, RouteSideData toRouteSide)
        {
            // The two-argument form copies blockID as well.
            Copy(fromRouteSide, toRouteSide, true);
        }

        /// <summary>
        /// Copy values of route side only, does not change routesection data
        /// </summary>
        public static void Copy(RouteSideData fromRouteSide, RouteSideData toRouteSide, bool isCopyBlockID)
        {
            toRouteSide.buildingOffset = fromRouteSide.buildingOffset;
            toRouteSide.buildingColor = fromRouteSide.buildingColor;
            toRouteSide.buildingShading = fromRouteSide.buildingShading;
            toRouteSide.entrances = fromRouteSide.entrances;
            toRouteSide.isEntranceTotal = fromRouteSide.isEntranceTotal;
            toRouteSide.isHideRouteObjects = fromRouteSide.isHideRouteObjects;

            toRouteSide.isOverrideBlockDepth = fromRouteSide.isOverrideBlockDepth;
            toRouteSide.overrideBlockDepth = fromRouteSide.overrideBlockDepth;
            // Passing false keeps the target linked to its own block while every other setting is
            // overwritten.
            if(isCopyBlockID) toRouteSide.blockID = fromRouteSide.blockID;

            toRouteSide.statBuildingDepth = fromRouteSide.statBuildingDepth;
            toRouteSide.statBuildingHeight = fromRouteSide.statBuildingHeight;
            toRouteSide.statBuildingName = fromRouteSide.statBuildingName;
        }

        /// <summary>
        /// Save data
        /// </summary>
        public void Save(string nodeName, XmlTextWriter writer)
        {
            // The statistics fields are not written here; Copy carries them but they are not
            // saved.
            writer.WriteStartElement(nodeName);

            writer.WriteAttributeString("BuildingOffset", buildingOffset.ToString());
            // Colour is stored as the signed ARGB integer and restored with Color.FromArgb(int).
            writer.WriteAttributeString("BuildingColor", buildingColor.ToArgb().ToString());
            writer.WriteAttributeString("BuildingShading", buildingShading);
            writer.WriteAttributeString("Entrances", entrances.ToString());
            writer.WriteAttributeString("IsEntranceTotal", isEntranceTotal.ToString());
            writer.WriteAttributeString("BlockID", blockID.ToString());
            writer.WriteAttributeString("IsHideRouteObjects", isHideRouteObjects.ToString());

            writer.WriteAttributeString("IsOverrideBlockDepth", isOverrideBlockDepth.ToString());
            writer.WriteAttributeString("OverrideBlockDepth", overrideBlockDepth.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Load data from file or database
        /// </summary>
        public void Load(XmlReader reader)
        {
            try { buildingOffset = float.Parse(reader["BuildingOffset"]); } catch { buildingOffset = 0; }
            try { buildingColor = Color.FromArgb(Int32.Parse(reader["BuildingColor"])); } catch { buildingColor = Color.White; }
            buildingShading = reader["BuildingShading"];
            // Both an empty value and a missing attribute (null) become "Solid", so shading is
            // never left blank.
            if (buildingShading == "" ||
                buildingShading == null)
                buildingShading = "Solid";

            try { entrances = float.Parse(reader["Entrances"]); } catch { entrances = 0; }
            try { isEntranceTotal = bool.Parse(reader["IsEntranceTotal"]); } catch { isEntranceTotal = true; }
            try { isHideRouteObjects = bool.Parse(reader["IsHideRouteObjects"]); } catch { isHideRouteObjects = false; }

            try { isOverrideBlockDepth = bool.Parse(reader["IsOverrideBlockDepth"]); } catch { isOverrideBlockDepth = false; }
            // Like the other numeric reads, parsing follows the current thread culture, so it must
            // match the culture used by Save.
            try { overrideBlockDepth = float.Parse(reader["OverrideBlockDepth"]); } catch { overrideBlockDepth = 10; }
        }
    }
}
