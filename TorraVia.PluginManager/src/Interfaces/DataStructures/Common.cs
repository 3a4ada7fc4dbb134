using System;

namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    /// These constants simplify the communicate of fields types and time units
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Enums indicate the types of BasicFields, the BasicDatastructure plugins can include
        /// </summary>
        public enum BasicFieldTypes { Double, StringMultipleChoice, String, Bool }

        /// <summary>
        /// Enums show the result of the startup screen - where the screen is cancelled a value can be returned indicating that loading is the preferred action
        /// </summary>
        public enum StartUpScreenResult {None, LoadRequest, QuitRequest}

        /// <summary>
        /// This constant converts string to a basic field type
        /// </summary>
        /// <param name="s">a type as a string</param>
        /// <returns>the corresponding BasicFieldType</returns>
        public static BasicFieldTypes StringToBasicFieldTypes(string s)
        {
            // The match is exact and case-sensitive. "Double" gives Double, but "double", null,
            // empty or unknown text falls back to String without an error.
            foreach (BasicFieldTypes type in Enum.GetValues(typeof(BasicFieldTypes)))
            {
                if (Enum.GetName(typeof(BasicFieldTypes), type) == s)
                {
                    return type;
                }
            }
            return BasicFieldTypes.String;
        }

        /// <summary>
        /// Indicate a time interval
        /// </summary>
        public enum TimeIntervals { None, PerDay, PerWeek, PerMonth, PerYear, PerDecade, PerCentury }

        /// <summary>
        /// Indicates the type of modifiers that can be added to be added to a particular time unit e.g. per day per unit, per day per person etc.
        /// </summary>
        public enum UnitModifiers { None, PerUnit, PerPerson }

        /// <summary>
        /// This constant converts a time interval to a string
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string TimeIntervalToString(TimeIntervals t)
        {
            // None and any value outside the enum return "", so appending the result adds nothing.
            // TimeIntervalToString(PerWeek) + UnitModifierToString(PerPerson) gives
            // "/week/person".
            switch (t)
            {
                case TimeIntervals.None:
                    return "";
                case TimeIntervals.PerDay:
                    return "/day";
                case TimeIntervals.PerWeek:
                    return "/week";
                case TimeIntervals.PerMonth:
                    return "/month";
                case TimeIntervals.PerYear:
                    return "/year";
                case TimeIntervals.PerDecade:
                    return "/decade";
                case TimeIntervals.PerCentury:
                    return "/century";
                default:
                    return "";
            }
        }

        /// <summary>
        /// This constant converts a unit modifier to a string  e.g. per day per unit, per day per person etc.
        /// </summary>
        /// <param name="t">a unit modifier</param>
        /// <returns>the unit modifier as a string</returns>
        public static string UnitModifierToString(UnitModifiers t)
        {
            // None and any value outside the enum return "", as for time intervals.
            switch (t)
            {
                case UnitModifiers.None:
                    return "";
                case UnitModifiers.PerUnit:
                    return "/unit";
                case UnitModifiers.PerPerson:
                    return "/person";
                default:
                    return "";
            }
        }
    }
}
