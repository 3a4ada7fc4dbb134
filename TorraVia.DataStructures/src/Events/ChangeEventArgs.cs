using System;
using System.Collections.Generic;

namespace TorraVia.DataStructures.Events
{
    /// <summary> 
    /// An event containing the differences between a pre-change and post-change instance.
    /// All ChangeEventArgs.ChangeEventArgsSubtype members initial all fields to false.
    /// </summary>
    public class ChangeEventArgs
    {
        /// <summary>
        /// Each target maps to one subtype field below, except GeneralItem, which is stored in
        /// GeneralObjectChangeArgs.
        /// </summary>
        public enum ChangeTarget { Node, Route, Block, CityItem, GeneralItem, Tree, GraphicsObject };
        public ChangeEventArgsSubtype NodeChangeArgs;
        public ChangeEventArgsSubtype RouteChangeArgs;
        public ChangeEventArgsSubtype BlockChangeArgs;
        public ChangeEventArgsSubtype CityItemChangeArgs;
        public ChangeEventArgsSubtype GeneralObjectChangeArgs;
        public ChangeEventArgsSubtype TreeChangeArgs;
        public ChangeEventArgsSubtype GraphicsObjectChangeArgs;
        /// <summary>
        /// Set to true if no changes are other than being stored to file.
        /// </summary>
        public bool isNoChangesMade; //for archiving
        /// <summary>
        /// Set to true if a change to a node means the routes need to reparse for network changes.
        /// </summary>
        public bool isNetworkReparseRequired;

        /// <summary>
        /// Every subtype must exist before any constructor sets flags, so both constructors call
        /// this first; afterwards no subtype field is null and the flag methods can dereference
        /// them without checks.
        /// </summary>
        private void InitializeDataStructures()
        {
            NodeChangeArgs = new ChangeEventArgsSubtype();
            RouteChangeArgs = new ChangeEventArgsSubtype();
            BlockChangeArgs = new ChangeEventArgsSubtype();
            CityItemChangeArgs = new ChangeEventArgsSubtype();
            GeneralObjectChangeArgs = new ChangeEventArgsSubtype();
            TreeChangeArgs = new ChangeEventArgsSubtype();
            GraphicsObjectChangeArgs = new ChangeEventArgsSubtype();
        }

        /// <summary>
        /// Create a change event with no flags raised.
        /// </summary>
        public ChangeEventArgs()
        {
            InitializeDataStructures();
        }

        /// <summary>
        /// Is infomation only or no flags raised?
        /// </summary>
        //THIS ISN"T COMPREHENSIVE (i.e. there might still be some other flag raised somewhere)
        public bool isInfoOnlyOrNoFlagRaised()
        {
            // Every subtype's isDefaultElementChanged and ChangeIDs are ignored here, as is
            // isNoChangesMade, so an event raising only those still counts as info-only.
            return (NodeChangeArgs.isInfoOnlyOrNoFlagRaised() && RouteChangeArgs.isInfoOnlyOrNoFlagRaised() && BlockChangeArgs.isInfoOnlyOrNoFlagRaised() && CityItemChangeArgs.isInfoOnlyOrNoFlagRaised() && GeneralObjectChangeArgs.isInfoOnlyOrNoFlagRaised() && TreeChangeArgs.isInfoOnlyOrNoFlagRaised() && GraphicsObjectChangeArgs.isInfoOnlyOrNoFlagRaised() && !isNetworkReparseRequired);
        }

        /// <summary>
        /// Create a change event with one change affecting only routes.
        /// </summary>
        public ChangeEventArgs(bool aisRouteGeometryChanged, bool aisRouteAppearanceChanged, bool aisRouteStatsChanged, bool aisRouteInfoOnlyChanged)
        {
            // Only RouteChangeArgs is touched; every other subtype keeps all flags false.
            InitializeDataStructures();

            RouteChangeArgs.isGeometryChanged = aisRouteGeometryChanged;
            RouteChangeArgs.isAppearanceChanged = aisRouteAppearanceChanged;
            RouteChangeArgs.isStatsChanged = aisRouteStatsChanged;
            RouteChangeArgs.isInfoOnlyChanged = aisRouteInfoOnlyChanged;
        }

        /// <summary>
        /// Create a change event with one change only.
        /// </summary>
        public ChangeEventArgs(ChangeTarget aChangeTarget, bool aisGeometryChanged, bool aisAppearanceChanged, bool aisStatsChanged, bool aisInfoOnlyChanged)
        {
            InitializeDataStructures();

            // Stays null for a value outside the enum, in which case no subtype is touched and the
            // event carries no flags.
            ChangeEventArgsSubtype thisArg = null;
            switch (aChangeTarget)
            {
                case ChangeTarget.Block: thisArg = BlockChangeArgs; break;
                case ChangeTarget.CityItem: thisArg = CityItemChangeArgs; break;
                case ChangeTarget.GeneralItem: thisArg = GeneralObjectChangeArgs; break;
                case ChangeTarget.Node: thisArg = NodeChangeArgs; break;
                case ChangeTarget.Route: thisArg = RouteChangeArgs; break;
                case ChangeTarget.Tree: thisArg = TreeChangeArgs; break;
                case ChangeTarget.GraphicsObject: thisArg = GraphicsObjectChangeArgs; break;
            }
            if (thisArg != null)
            {
                thisArg.isGeometryChanged = aisGeometryChanged;
                thisArg.isAppearanceChanged = aisAppearanceChanged;
                thisArg.isStatsChanged = aisStatsChanged;
                thisArg.isInfoOnlyChanged = aisInfoOnlyChanged;
            }
        }

        /// <summary>
        /// Flags and other data indicating the type of change made to an instance of a category of item.
        /// </summary>
        public class ChangeEventArgsSubtype
        {
            /// <summary>
            /// The location, height, direction or some other geometric aspect of the item has changed.  Used in the plan view control to indicate that the size and locations of various things need to be reevaluated.
            /// </summary>
            public bool isGeometryChanged;
            /// <summary>
            /// The appearance of the items may have changed.  Used in the and plan and 3D view controls to indicate that the the painting code needs reevaluating.
            /// </summary>
            public bool isAppearanceChanged;
            /// <summary>
            /// The statistical results of the items have changed.
            /// </summary>
            public bool isStatsChanged;
            /// <summary>
            /// Indicates that something about the item that the user doesn't care about (like dirty flags) has changed.  Ensures that the city file is saved.  
            /// </summary>
            public bool isInfoOnlyChanged;
            //some items may need a specific identifier
            public List<long> ChangeIDs;
            //and the custom data code may need updating
            public bool isDefaultElementChanged;

            /// <summary>
            /// Is any flag raised?
            /// </summary>
            public bool isAnyFlagRaised()
            {
                // ChangeIDs is not checked, so a non-empty ID list with every flag false still
                // reports no flag raised.
                return (isGeometryChanged || isAppearanceChanged || isStatsChanged || isInfoOnlyChanged || isDefaultElementChanged);
            }
            /// <summary>
            /// Is infomation only or no flags raised?
            /// </summary>
            public bool isInfoOnlyOrNoFlagRaised()
            {
                // isInfoOnlyChanged and isDefaultElementChanged are deliberately left out, so
                // either may be true and this still returns true.
                return (!isGeometryChanged && !isAppearanceChanged && !isStatsChanged);
            }
        }
    }

    /// <summary>
    /// Indicates to the plan view control that the render structure needs reevaluating.  The renderstructure is drawn by the 3D view control and is needed for the plan view too if doing a snapshot.
    /// </summary>
    public class RenderStructureUpdateFlags
    {
        /// <summary>
        /// All flags start false; callers raise the parts to redraw and clear them with SetToFalse
        /// once the render structure is rebuilt.
        /// </summary>
        public bool isUpdateAllRenderStructures;
        public bool isUpdateNodes;
        public bool isUpdateRoutes;
        public bool isUpdateBlocks;
        public bool isUpdateSubdivisions;
        public bool isUpdateTrees;
        public bool isUpdateGraphicsObjects;
        public bool isUpdateCityItems;
        public bool isUpdateGroundPlaneImages;
        public bool isUpdateDXFGroundMaps;
        public bool isUpdateMiscellaneous;
        public bool isUpdateLabels;

        /// <summary>
        /// Are any of the data flag raised?
        /// </summary>
        public bool isCallToUpdateRenderStructureRequired()
        {
            // True if any one flag is raised; isUpdateCityItems appears twice but that does not
            // change the result.
            if (isUpdateAllRenderStructures || isUpdateNodes || isUpdateRoutes || isUpdateBlocks || isUpdateSubdivisions || isUpdateTrees || isUpdateGraphicsObjects || isUpdateCityItems || isUpdateCityItems || isUpdateGroundPlaneImages || isUpdateDXFGroundMaps || isUpdateMiscellaneous || isUpdateLabels)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sets all the data flags to false.
        /// </summary>
        public void SetToFalse()
        {
            isUpdateAllRenderStructures = false;
            isUpdateNodes = false;
            isUpdateRoutes = false;
            isUpdateBlocks = false;
            isUpdateSubdivisions = false;
            isUpdateTrees = false;
            isUpdateGraphicsObjects = false;
            isUpdateCityItems = false;
            isUpdateGroundPlaneImages = false;
            isUpdateDXFGroundMaps = false;
            isUpdateMiscellaneous = false;
            isUpdateLabels = false;
        }
    }

}
