/*
 * Declares a set of statistics fields read by position and count, computed from untyped target,
 * parent and main-data objects, summed with another set and reset. Each field holds a double,
 * string or bool value with its type, units, time interval and chart colour; the extended field
 * adds untyped shading settings.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    public partial interface IStatsDataStructure
    {
        IStatsDataField this[int i] { get; }
        int Count { get; }

        /// <summary>
        /// The arguments are typed as object, so the caller and the implementation must agree on
        /// their runtime types.
        /// </summary>
        void ComputeStatsVariables(object TargetObject, object ParentObject, object aMainData);
        void AddStats(IStatsDataStructure StatsDataToAdd);
        void Reset();
    }

    public interface IStatsDataField
    {
        //General Fields
        string Name { get; set; }
        string Caption { get; set; }
        double DoubleValueSI { get; set; }
        string StringValue { get; set; }
        bool BoolValue { get; set; }
        string MeasurementName { get; set; }
        Common.BasicFieldTypes Type { get; set; }
        Common.UnitModifiers UnitModifier { get; set; }
        Common.TimeIntervals TimeInterval { get; set; }
        Color ChartColor { get; set; }
        string Tag { get; set; }

        // Double (number) storage
        double ConvertToSIFactor { get; set; }

        bool isBlockShading { get; set; }
    }
    public interface IStatsDataFieldExtended : IStatsDataField 
    {
        // Shading conditions
        object ShadingVisualisationSettingsData { get; set; }
    }
}
