using System;
using System.Collections.Generic;

namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    ///  This is a structure that provides direct access for the plugins
    /// </summary>
    public interface IBasicField
    {
        /// <summary>
        /// get the column header name.
        /// </summary>
        /// <returns>the column header name</returns>
        string GetDisplayName();

        /// <summary>
        /// get the tooltip for the column
        /// </summary>
        /// <returns></returns>
        string GetDisplayTip();

        /// <summary>
        /// gets the name based on the custom naming setting
        /// </summary>
        /// <returns></returns>
        string GetOverrideDisplayName();

        /// <summary>
        /// get the fields type
        /// </summary>
        /// <returns>the fields type</returns>
        Common.BasicFieldTypes GetFieldType();

        /// <summary>
        ///      possible to retrieve a time unit from the column (e.g. for a column of this type "busses/day", you cannot have a week time unit specified.
        /// </summary>
        /// <returns>the time interval</returns>
        Common.TimeIntervals GetTimeUnits();
        
        /// <summary>
        /// get the string value of a particular column field at the index position
        /// </summary>
        /// <param name="index">index position</param>
        /// <returns>the string value</returns>
        string GetStringValue(int index);

        /// <summary>
        /// get the multiple choice string values e.g. options for Fast, Slow, Mid as available for "Storage Type"
        /// </summary>
        /// <returns>value strings</returns>
        List<String> GetMultipleChoiceStrings();

        /// <summary>
        /// get the double value of a particular field at the index position
        /// </summary>
        /// <param name="index">index position</param>
        /// <returns>the double value</returns>
        double GetDoubleValue(int index);
        
        /// <summary>
        /// Get a bool value from the column at this position (e.g. True/False)
        /// </summary>
        /// <param name="index">the specific index here</param>
        /// <returns>the boolean value</returns>
        bool GetBoolValue(int index);

        /// <summary>
        /// Number of relevant rows for this datafield
        /// </summary>
        /// <returns>the number of rows</returns>
        int GetRows();
        
        /// <summary>
        /// Get the minimum for the value
        /// </summary>
        /// <returns>the minimum</returns>
        double GetMin();

        /// <summary>
        /// Get the maximum value
        /// </summary>
        /// <returns>the maximum</returns>
        double GetMax();


    }
}
