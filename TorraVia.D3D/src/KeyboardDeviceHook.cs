/*
 * Keeps a KeyboardState for key polling and builds NumberString, a text of up to three
 * comma-separated numbers, one key press at a time. UpdateNumberString appends or deletes a
 * character, then keeps the result only if GetComplexStringValue accepts it, so text changed this
 * way stays parseable after every keystroke. GetComplexStringValue is the same parser the value
 * getters use, and GetNumberStringValue reads the current text back as a first value plus two
 * optional ones.
 */
namespace TorraVia.D3D
{
    using System;
    using System.Windows.Forms;

    public class KeyboardDeviceHook
    {
        public KeyboardState state;
        /// <summary>
        /// Typed numeric text; it starts empty, which reads as 0.
        /// </summary>
        public string NumberString = "";

        public KeyboardDeviceHook()
        {
            this.state = new KeyboardState();
        }

        /// <summary>
        /// Main-row and number-pad digits add the same character; comma, minus, period and Decimal
        /// add their symbols, and Backspace or Delete remove the last character, with a single
        /// character becoming empty. Other keys leave the text as it was. For example, from "3." a
        /// further period gives "3..", which fails to parse, so NumberString stays "3.".
        /// </summary>
        public void UpdateNumberString(Keys k)
        {
            string numberString = this.NumberString;
            switch (k)
            {
                case Keys.D0:
                    numberString = numberString + "0";
                    break;

                case Keys.D1:
                    numberString = numberString + "1";
                    break;

                case Keys.D2:
                    numberString = numberString + "2";
                    break;

                case Keys.D3:
                    numberString = numberString + "3";
                    break;

                case Keys.D4:
                    numberString = numberString + "4";
                    break;

                case Keys.D5:
                    numberString = numberString + "5";
                    break;

                case Keys.D6:
                    numberString = numberString + "6";
                    break;

                case Keys.D7:
                    numberString = numberString + "7";
                    break;

                case Keys.D8:
                    numberString = numberString + "8";
                    break;

                case Keys.D9:
                    numberString = numberString + "9";
                    break;

                case Keys.NumPad0:
                    numberString = numberString + "0";
                    break;

                case Keys.NumPad1:
                    numberString = numberString + "1";
                    break;

                case Keys.NumPad2:
                    numberString = numberString + "2";
                    break;

                case Keys.NumPad3:
                    numberString = numberString + "3";
                    break;

                case Keys.NumPad4:
                    numberString = numberString + "4";
                    break;

                case Keys.NumPad5:
                    numberString = numberString + "5";
                    break;

                case Keys.NumPad6:
                    numberString = numberString + "6";
                    break;

                case Keys.NumPad7:
                    numberString = numberString + "7";
                    break;

                case Keys.NumPad8:
                    numberString = numberString + "8";
                    break;

                case Keys.NumPad9:
                    numberString = numberString + "9";
                    break;

                case Keys.Oemcomma:
                    numberString = numberString + ",";
                    break;

                case Keys.OemMinus:
                    numberString = numberString + "-";
                    break;

                case Keys.Decimal:
                case Keys.OemPeriod:
                    numberString = numberString + ".";
                    break;

                case Keys.Back:
                case Keys.Delete:
                    if (numberString.Length > 1)
                    {
                        numberString = numberString.Substring(0, numberString.Length - 1);
                        break;
                    }
                    numberString = "";
                    break;
            }
            if (this.isNumberStringProperlyFormatted(numberString))
            {
                this.NumberString = numberString;
            }
        }

        private bool isNumberStringProperlyFormatted(string aString)
        {
            // Only the validity flag matters here; the parsed values are discarded.
            this.GetComplexStringValue(aString, out _, out _, out bool isStringValid);
            return isStringValid;
        }

        public double GetNumberStringValue()
        {
            return this.GetNumberStringValue(out _, out _);
        }

        public double GetNumberStringValue(out double Arg2, out double Arg3)
        {
            // The validity flag is dropped because the stored text is read as it is; a field that
            // fails to parse reads as 0 or NaN.
            return this.GetComplexStringValue(this.NumberString, out Arg2, out Arg3, out _);
        }

        /// <summary>
        /// Splits on commas into up to three fields. The first is returned and the others go to
        /// Arg2 and Arg3. Empty or partial fields such as "", ".", "-" and "-." count as unfinished
        /// input: they leave 0 for the first value and NaN for the others. For example, "1.5,-2"
        /// returns 1.5 with Arg2 -2 and Arg3 NaN. Fields are parsed with the invariant culture (the
        /// typed decimal separator is always '.'), and text after a third comma is neither parsed nor
        /// checked.
        /// </summary>
        public double GetComplexStringValue(string aString, out double Arg2, out double Arg3, out bool isValidString)
        {
            isValidString = true;
            double value = 0.0;
            Arg2 = double.NaN;
            Arg3 = double.NaN;
            if ((aString == null) || (((aString == "") && (aString == ".")) || (aString == "-")))
            {
                return 0.0;
            }
            int startIndex = 0;
            // Each field runs up to the next comma or, when none is left, to the end of the
            // string.
            int index = aString.IndexOf(",", startIndex);
            string str = (index >= 0) ? aString.Substring(startIndex, index - startIndex) : aString.Substring(startIndex, aString.Length - startIndex);
            // Partial fields are skipped before parsing so typing can pass through states like "-"
            // or "-." on the way to "-.5", which UpdateNumberString would otherwise reject.
            if (((str != "") && (str != ".")) && ((str != "-") && (str != "-.")))
            {
                try
                {
                    // A field that fails to parse marks the whole string invalid but leaves its
                    // default of 0 or NaN in place.
                    value = double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    isValidString = false;
                }
            }
            // The second field is read only when the first search found a comma, and index then
            // holds the next search's result, so the third field below needs a second comma. For
            // example, "4,5" gives 4 with Arg2 5, and the third step is skipped, leaving Arg3 NaN.
            if (index >= 0)
            {
                startIndex = index + 1;
                index = aString.IndexOf(",", startIndex);
                str = (index >= 0) ? aString.Substring(startIndex, index - startIndex) : aString.Substring(startIndex, aString.Length - startIndex);
                if (((str != "") && (str != ".")) && ((str != "-") && (str != "-.")))
                {
                    try
                    {
                        Arg2 = double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        isValidString = false;
                    }
                }
            }
            if (index >= 0)
            {
                startIndex = index + 1;
                index = aString.IndexOf(",", startIndex);
                str = (index >= 0) ? aString.Substring(startIndex, index - startIndex) : aString.Substring(startIndex, aString.Length - startIndex);
                if (((str != "") && (str != ".")) && ((str != "-") && (str != "-.")))
                {
                    try
                    {
                        Arg3 = double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        isValidString = false;
                    }
                }
            }
            return value;
        }
    }
}
