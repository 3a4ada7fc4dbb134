/*
 * Maps data values to display colours under one of several shading modes and moves those settings
 * between instances and XML. Numeric values are coloured either by a two- or three-stop gradient
 * or by the first matching entry in a list of ranges. Gradient stops may be open-ended, and are
 * then resolved against a range the caller supplies. Text values are coloured by exact match
 * against a list of value entries. Save writes the mode, colours and stops as attributes of one
 * element, with wrapper elements holding the entries, and Load reads the same shape back; Copy
 * deep-copies both entry lists.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using TorraVia.Utils;

namespace TorraVia.DataStructures.Settings
{
    public class ShadingVisualisationSettingsData
    {
        /// <summary>
        /// Gradient spans no wider than this are treated as zero. The fraction then stays at its
        /// default of 0.5 instead of dividing by a near-zero span.
        /// </summary>
        private const double EPS = 1e-5; // finite precision of double

        public bool statIsUsed = true;

        /// <summary>
        /// One entry for the DiscreteRanges mode: a value between minValue and maxValue, inclusive
        /// and with the bounds in either order, gets colour.
        /// </summary>
        public class ShadingRangeEntryData
        {
            #region ShadingRangeEntryData: Save and Load methods implementation
            public void Save(XmlTextWriter writer)
            {
                writer.WriteStartElement("ShadingRangeEntryData");
                // The "R" format makes each double read back exactly, whereas the outer element's
                // stops use plain ToString.
                writer.WriteAttributeString("MinValue", minValue.ToString("R"));
                writer.WriteAttributeString("MaxValue", maxValue.ToString("R"));
                writer.WriteAttributeString("Colour", colour.ToArgb().ToString());
                writer.WriteEndElement();
            }

            /// <summary>
            /// Reads from the element the reader is on. A missing or malformed attribute throws,
            /// and that stops the outer Load's scan.
            /// </summary>
            public void Load(XmlReader reader)
            {
                minValue = double.Parse(reader["MinValue"]);
                maxValue = double.Parse(reader["MaxValue"]);
                colour = Color.FromArgb(int.Parse(reader["Colour"]));
            }

            /// <summary>
            /// Copies the parameter values of an object to a second exising object. Behaves as the equal operator without having to create a new ShadingRangeEntryData object
            /// A clone method is not required towards that end 
            /// </summary>
            /// <param name="fromShadingRangeEntryData"> the object whose properties are to be copied</param>
            /// <param name="toShadingRangeEntryData"> the object to which to copy the parameters</param>
            public static void Copy(ShadingRangeEntryData fromShadingRangeEntryData, ShadingRangeEntryData toShadingRangeEntryData)
            {
                toShadingRangeEntryData.minValue = fromShadingRangeEntryData.minValue;
                toShadingRangeEntryData.maxValue = fromShadingRangeEntryData.maxValue;
                toShadingRangeEntryData.colour = fromShadingRangeEntryData.colour;
            }
            #endregion // ShadingRangeEntryData: Save and Load methods implementation

            /// <summary>
            /// The defaults span every finite double, so a fresh entry matches any finite value.
            /// </summary>
            public double minValue = double.MinValue;
            public double maxValue = double.MaxValue;
            public Color colour = Color.White;
        }

        /// <summary>
        /// The shading color data entry used within the shading options
        /// </summary>
        public class ShadingValueEntryData
        {
            #region ShadingValueEntryData: Save and Load methods implementation
            public void Save(XmlTextWriter writer)
            {
                writer.WriteStartElement("ShadingValueEntryData");
                writer.WriteAttributeString("Value", value);
                writer.WriteAttributeString("Colour", colour.ToArgb().ToString());
                writer.WriteEndElement();
            }

            /// <summary>
            /// A missing Value becomes an empty string, but a missing or bad Colour throws out of
            /// this method.
            /// </summary>
            public void Load(XmlReader reader)
            {
                value = reader["Value"];
                if (value == null)
                    value = "";
                colour = Color.FromArgb(int.Parse(reader["Colour"]));
            }

            /// <summary>
            /// Copies the parameter values of an object to a second exising object. Behaves as the equal operator without having to create a new ShadingValueEntryData object
            /// A clone method is not required towards that end 
            /// </summary>
            /// <param name="fromSVED"> the object whose properties are to be copied</param>
            /// <param name="toSVED"> the object to which to copy the parameters</param>
            public static void Copy(ShadingValueEntryData fromSVED, ShadingValueEntryData toSVED)
            {
                toSVED.value = fromSVED.value;
                toSVED.colour = fromSVED.colour;
            }
            #endregion // ShadingValueEntryData: Save and Load methods implementation

            public string value = "";
            public Color colour = Color.White;
        }

        #region ShadingVisualisationSettingsData: Parameters List

        /// <summary>
        /// DiscreteRanges and the two gradient types drive the numeric GetColourFromValue;
        /// DiscreteValues drives the text one.
        /// </summary>
        public enum ShadingVisualisationTypes
        {
            Default,
            DiscreteValues, // rely on read discrete values
            DiscreteRanges, // rely on a read value falling within a predefined range
            GradientTwoColour,
            GradientThreeColour
        }

        /// <summary>
        /// Unset, this is Default, the first member, and under it the numeric GetColourFromValue
        /// returns white.
        /// </summary>
        public ShadingVisualisationTypes shadingVisualisationType;


        /// <summary>
        /// The ranges for the DiscreteRanges shading option
        /// </summary>
        public List<ShadingRangeEntryData> shadingRanges = new List<ShadingRangeEntryData>();

        /// <summary>
        /// The colours for the DiscreteValues shading option
        /// </summary>
        public List<ShadingValueEntryData> shadingValues = new List<ShadingValueEntryData>();

        /// <summary>
        /// zeroColor is what the text GetColourFromValue returns when nothing matches. Within this
        /// class the two flags and naColor are only stored, copied and serialised.
        /// </summary>
        public bool isZeroColorDefault = true;
        public Color zeroColor = Color.White;
        public bool isNAColorSameAsZero = true;
        public Color naColor = Color.White;

        public bool isInterpolationRGB = true;
        /// <summary>
        /// Infinite stops are placeholders, resolved to the minValue or maxValue passed to
        /// GetColourFromValue. midValue has no initializer, so it starts at 0, a finite stop.
        /// </summary>
        public double startValue = double.NegativeInfinity;
        public Color startColour = Color.Green;
        public double midValue;
        public Color midColour = Color.Yellow;
        public double endValue = double.PositiveInfinity;
        public Color endColour = Color.Red;

        #endregion // ShadingVisualisationSettingsData: Parameters List

        /// <summary>
        /// Resolves each stop first: negative infinity becomes minValue and positive infinity
        /// becomes maxValue, so with the defaults a two-colour gradient runs from minValue to
        /// maxValue. Whatever their names suggest, maxer holds the start stop and miner the end
        /// stop.
        /// </summary>
        public Color GetColourFromValue(double value, double minValue, double maxValue)
        {
            double maxer = startValue;
            if (startValue == double.NegativeInfinity)
                maxer = minValue;
            if (startValue == double.PositiveInfinity)
                maxer = maxValue;

            double mider = midValue;
            if (midValue == double.NegativeInfinity)
                mider = minValue;
            if (midValue == double.PositiveInfinity)
                mider = maxValue;

            double miner = endValue;
            if (endValue == double.NegativeInfinity)
                miner = minValue;
            if (endValue == double.PositiveInfinity)
                miner = maxValue;

            // 0.5 is kept when a span is within EPS, which gives an even blend of the two colours.
            double frac = 0.5;
            if (shadingVisualisationType == ShadingVisualisationTypes.GradientTwoColour)
            {
                // Example: start 0, end 10 and value 2.5 give frac 0.25. Stops may descend, and
                // values outside them give fractions below 0 or above 1, which InterpolateColour
                // clamps.
                if (Math.Abs(maxer - miner) > EPS)
                    frac = (value - maxer) / (miner - maxer);
                return InterpolateColour(frac, startColour, endColour);
            }
            else if (shadingVisualisationType == ShadingVisualisationTypes.GradientThreeColour)
            {
                // The product is negative only when value and the end stop lie on opposite sides
                // of the mid stop, that is, when value is on the start side. With stops 0, 5, 10,
                // value 2 gives (2-5)*(10-5) = -15, so frac = 2/5 = 0.4 from start to mid. Value 7
                // gives 10, so frac = (7-5)/5 = 0.4 from mid to end. Value 5 gives 0 and lands
                // exactly on midColour.
                if ((value - mider) * (miner - mider) < 0)
                {         // If value used is within <startValue, midValue>
                    if (Math.Abs(mider - maxer) > EPS)
                        frac = (value - maxer) / (mider - maxer);
                    return InterpolateColour(frac, startColour, midColour);
                }
                else
                {  // if value used is within <midValue, endValue>
                    if (Math.Abs(miner-mider) > EPS)
                        frac = (value - mider) / (miner - mider);
                    return InterpolateColour(frac, midColour, endColour);
                }   
            }
            else if (shadingVisualisationType == ShadingVisualisationTypes.DiscreteRanges)
            {
                // Entries are tested in list order and the first hit wins, so overlapping ranges
                // resolve to the earlier entry. The second clause accepts entries whose bounds
                // were stored reversed.
                for (int i = 0; i < shadingRanges.Count; i++)
                {
                    if (value >= shadingRanges[i].minValue && value <= shadingRanges[i].maxValue || value <= shadingRanges[i].minValue && value >= shadingRanges[i].maxValue)
                        return shadingRanges[i].colour;
                }
                return Color.White;
            }
            else
            {
                return Color.White;
            }
        }

        /// <summary>
        /// Only the DiscreteValues mode looks at the entries. The match is exact and case-sensitive
        /// and the first equal entry wins; another mode or no match returns zeroColor.
        /// </summary>
        public Color GetColourFromValue(string value)
        {
            if (shadingVisualisationType == ShadingVisualisationTypes.DiscreteValues)
            {
                for (int i = 0; i < shadingValues.Count; i++)
                {
                    if (shadingValues[i].value == value)
                        return shadingValues[i].colour;
                }
            }
            return zeroColor;
        }

        /// <summary>
        /// The fraction is clamped to 0..1 first, so out-of-range values settle on the nearer
        /// colour.
        /// </summary>
        private Color InterpolateColour(double fraction, Color colourA, Color colourB)
        {
            fraction = Math.Max(0.0, Math.Min(1.0, fraction));
            // The hue-luminance path turns System.Drawing's HSB values into 0..255 integers: the
            // larger of the two saturations, each brightness, and each hue scaled down from
            // degrees. For example, 180 degrees becomes 127 after truncation.
            if (isInterpolationRGB) // if it is RGB 
            {
                return Colours.InterpolateColorWithRGB(fraction, colourA, colourB);
            }
            else  // if it is hue and luminance
                return Colours.InterpolateColorWithHueLum(fraction, (int)(255.0 * Math.Max(colourA.GetSaturation(), colourB.GetSaturation())), (int)(255.0 * colourA.GetBrightness()), (int)(255.0 * colourB.GetBrightness()), (int)(255.0 * colourA.GetHue() / 360.0), (int)(255.0 * colourB.GetHue() / 360.0));
        }

        #region ShadingVisualisationSettingsData: Save and Load methods implementation
        /// <summary>
        /// Stops are written with the culture's ToString while entries use "R", so the stops read
        /// back correctly only under the same culture.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("ShadingVisualisationSettingsData"); //starts ShadingVisualisationSettingsData

            // The mode is stored by name, and Load matches that name against the enum's names.
            writer.WriteAttributeString("ShadingVisualisationType", Enum.GetName(typeof(ShadingVisualisationTypes), shadingVisualisationType));
            writer.WriteAttributeString("IsZeroColorDefault", isZeroColorDefault.ToString());
            writer.WriteAttributeString("ZeroColor", zeroColor.ToArgb().ToString());
            writer.WriteAttributeString("IsNAColorSameAsZero", isNAColorSameAsZero.ToString());
            writer.WriteAttributeString("NaColor", naColor.ToArgb().ToString());
            writer.WriteAttributeString("IsInterpolationRGB", isInterpolationRGB.ToString());
            writer.WriteAttributeString("StartValue", startValue.ToString());
            writer.WriteAttributeString("StartColour", startColour.ToArgb().ToString());
            writer.WriteAttributeString("MidValue", midValue.ToString());
            writer.WriteAttributeString("MidColour", midColour.ToArgb().ToString());
            writer.WriteAttributeString("EndValue", endValue.ToString());
            writer.WriteAttributeString("EndColour", endColour.ToArgb().ToString());

            writer.WriteStartElement("ShadingRanges"); // starts the shadingRanges
            for (int i = 0; i < shadingRanges.Count; i++)
                shadingRanges[i].Save(writer);
            writer.WriteEndElement(); // ends the shadingRanges

            writer.WriteStartElement("ShadingValues"); // starts the shadingValues
            for (int i = 0; i < shadingValues.Count; i++)
                shadingValues[i].Save(writer);
            writer.WriteEndElement(); // ends the shadingValues

            writer.WriteEndElement(); // ends ShadingVisualisationSettingsData
        }

        /// <summary>
        /// Attributes are read from the current node, so the reader must be positioned on the
        /// ShadingVisualisationSettingsData element.
        /// </summary>
        public void Load(XmlReader reader)
        {
            #region Load settings
            // A missing or unknown name leaves shadingVisualisationType as it was.
            foreach (ShadingVisualisationTypes v in Enum.GetValues(typeof(ShadingVisualisationTypes)))
            {
                if (Enum.GetName(typeof(ShadingVisualisationTypes), v) == reader["ShadingVisualisationType"])
                {
                    shadingVisualisationType = v;
                    break;
                }
            }
            // Attributes are read in order, and the first failure jumps to the empty catch. Fields
            // already read keep their new values, while the remaining fields and both lists keep
            // their old ones.
            try
            {
                isZeroColorDefault = bool.Parse(reader["IsZeroColorDefault"]);
                zeroColor = Color.FromArgb(int.Parse(reader["ZeroColor"]));
                isNAColorSameAsZero = bool.Parse(reader["IsNAColorSameAsZero"]);
                naColor = Color.FromArgb(int.Parse(reader["NaColor"]));

                isInterpolationRGB = bool.Parse(reader["IsInterpolationRGB"]);
                startValue = double.Parse(reader["StartValue"]);
                startColour = Color.FromArgb(int.Parse(reader["StartColour"]));
                midValue = double.Parse(reader["MidValue"]);
                midColour = Color.FromArgb(int.Parse(reader["MidColour"]));
                endValue = double.Parse(reader["EndValue"]);
                // EndColour alone may be missing or bad without stopping the load, in which case
                // endColour keeps its current value.
                try
                {
                    endColour = Color.FromArgb(int.Parse(reader["EndColour"]));
                }
                catch
                {
                }

                // The lists are cleared only after every other attribute has parsed, so a failed
                // attribute leaves the previous entries in place.
                shadingRanges.Clear();
                shadingValues.Clear();
                // The subtree scan finds entries by element name at any depth, whichever wrapper
                // holds them. An entry that fails to load stops the scan, and entries added before
                // it stay.
                reader = reader.ReadSubtree();

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "ShadingRangeEntryData":
                                {
                                    ShadingRangeEntryData sre = new ShadingRangeEntryData();
                                    sre.Load(reader);
                                    shadingRanges.Add(sre);
                                }
                                break;

                            case "ShadingValueEntryData":
                                {
                                    ShadingValueEntryData sve = new ShadingValueEntryData();
                                    sve.Load(reader);
                                    shadingValues.Add(sve);
                                }
                                break;
                        }
                    }
                }
            }
            catch
            {
            }
            #endregion // Load settings 
        }
        #endregion // ShadingVisualisationSettingsData: Save and Load methods implementation

        /// <summary>
        /// Copies the parameter values of an object to a second exising object. Behaves as the equal operator without having to create a new ShadingVisualisationSettingsData object
        /// A clone method is not required towards that end 
        /// </summary>
        /// <param name="fromShadingVisualisationSettingsData"> the object whose properties are to be copied</param>
        /// <param name="toShadingVisualisationSettingsData"> the object to which to copy the parameters</param>
        public static void Copy(ShadingVisualisationSettingsData fromShadingVisualisationSettingsData, ShadingVisualisationSettingsData toShadingVisualisationSettingsData)
        {
            toShadingVisualisationSettingsData.shadingVisualisationType = fromShadingVisualisationSettingsData.shadingVisualisationType;
            toShadingVisualisationSettingsData.isZeroColorDefault = fromShadingVisualisationSettingsData.isZeroColorDefault;
            toShadingVisualisationSettingsData.zeroColor = fromShadingVisualisationSettingsData.zeroColor;
            toShadingVisualisationSettingsData.isNAColorSameAsZero = fromShadingVisualisationSettingsData.isNAColorSameAsZero;
            toShadingVisualisationSettingsData.naColor = fromShadingVisualisationSettingsData.naColor;
            toShadingVisualisationSettingsData.isInterpolationRGB = fromShadingVisualisationSettingsData.isInterpolationRGB;
            toShadingVisualisationSettingsData.startValue = fromShadingVisualisationSettingsData.startValue;
            toShadingVisualisationSettingsData.startColour = fromShadingVisualisationSettingsData.startColour;
            toShadingVisualisationSettingsData.midValue = fromShadingVisualisationSettingsData.midValue;
            toShadingVisualisationSettingsData.midColour = fromShadingVisualisationSettingsData.midColour;
            toShadingVisualisationSettingsData.endValue = fromShadingVisualisationSettingsData.endValue;
            toShadingVisualisationSettingsData.endColour = fromShadingVisualisationSettingsData.endColour;

            // Clearing first leaves the target with exactly the source's entries. Each entry is
            // copied into a new object, so the two instances share no entry and later edits to one
            // do not reach the other.
            toShadingVisualisationSettingsData.shadingRanges.Clear();
            for (int i = 0; i < fromShadingVisualisationSettingsData.shadingRanges.Count; i++)
            {
                ShadingRangeEntryData sre = new ShadingRangeEntryData();
                ShadingRangeEntryData.Copy(fromShadingVisualisationSettingsData.shadingRanges[i], sre);
                toShadingVisualisationSettingsData.shadingRanges.Add(sre);
            }

            toShadingVisualisationSettingsData.shadingValues.Clear();
            for (int i = 0; i < fromShadingVisualisationSettingsData.shadingValues.Count; i++)
            {
                ShadingValueEntryData svd = new ShadingValueEntryData();
                ShadingValueEntryData.Copy(fromShadingVisualisationSettingsData.shadingValues[i], svd);
                toShadingVisualisationSettingsData.shadingValues.Add(svd);
            }
        }
    }
}
