using System.Collections.Generic;
using System.Windows.Forms;

namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    /// This interface is implemented when creating data structures for general objects
    /// </summary>
    public partial interface IBasicDataStructure
    {
        /// <summary>
        /// Here, the clean fields list is generated to prepare the data for merging with the city grid,
        /// so that the city grid takes on the relevantly named columns.
        /// </summary>
        /// <returns></returns>
        List<IBasicField> GetCleanFields();

        /// <summary>
        /// Here, the user inputted data is loaded to the datastructure (e.g. when a load operation is being proceeded)
        /// </summary>
        /// <param name="data">the data</param>
        void MergeDataFromCityGrid(object data);

        /// <summary>
        /// Tells the City grid how to instance general objects from the datastructures
        /// </summary>
        /// <param name="data">the data</param>
        void AddGeneralObjectsToCityGrid(object data);

        /// <summary>
        /// this value represents the colour in the City Grid (using a web standard)
        /// </summary>
        /// <returns>the background colour</returns>
        System.Drawing.Color GetFieldBackgroundColour();

        /// <summary>
        /// Checks to see if the field can be combined with fields that have the same name e.g. standard fields where multiple instances are allowed
        /// </summary>
        /// <param name="field">the field object</param>
        /// <returns>whether the field can be combined with fields that share the same name</returns>
        bool IsFieldAbleToBeCombinedWithFieldsOfTheSameName(IBasicField field);

        /// <summary>
        /// Retrieves the units which are shown in the home and city grid
        /// </summary>
        /// <returns>the units which are shown in the home and city grid</returns>
        Common.UnitModifiers GetUnitModifier();

        /// <summary>
        /// Display Units
        /// </summary>
        string DisplayUnits {get;}

        /// <summary>
        /// the total relevant for the row in the trip summary grid
        /// </summary>
        /// <returns>the total</returns>
        string GetTripSummaryColumnTitle();

        /// <summary>
        /// the total is swapped over in the person trip summary grid - only required when there are more people than sources
        /// </summary>
        /// <returns>true or false</returns>
        bool GetIsTotalSwappedOverToRowInPersonTripSummaryGrid();

        /// <summary>
        /// Defines whether it should be included in the affected rows condition in the main home grid
        /// </summary>
        /// <returns>true or false</returns>
        bool GetIsRelevantForRowViewInSourceHomeGrid();
    }
}
