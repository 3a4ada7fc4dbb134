using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace TorraVia.Controls
{
    /// <summary>
    /// UnitDropDownCombo extends the ComboBox class and makes it unit 
    /// and measurement aware in a similar fashion to the UnitTextBox. It can display units
    /// in addition to the normal text.
    /// </summary>
    [ToolboxItem(true)]
    public class UnitDropDownCombo : System.Windows.Forms.ComboBox
    {

        #region Events and control configuration

        public enum InputTypes
        {
            Numeric,
            Alphanumeric
        };

        public enum ValidationTypes
        {
            PositiveOrZero,
            PositiveOrZeroWholeNumber,
            AnyValue
        };

        /// <summary>Tells whether the validation event of the input should be ignored or not.</summary>
        private bool l_UpdateLocked = false;

        /// <summary>Holds value that should be multiplied with the input.</summary>
        private double CurrentScale = 1.0;

        /// <summary>Holds value that should be added after the value has been multiplied with the input.</summary>
        private double CurrentOffset = 0.0;

        /// <summary>Holds the type of input (Numeric / alphanumeric)</summary>
        private InputTypes l_InputType = InputTypes.Numeric;

        /// <summary>Holds the type of validation used during the input validation.</summary>
        private ValidationTypes l_ValidationType = ValidationTypes.AnyValue;

        /// <summary>True if allowed values include fractions.</summary>
        private bool l_AllowFractions;

        /// <summary>Holds whether zero values will be shown as '0' or empty value.</summary>
        private bool l_ShowZero = false;

        /// <summary>Holds number of decimal places displayed.</summary>
        private int l_DecimalPlaces = 3;

        /// <summary>Holds name of measurement connected to this unit combo. It determines the displayed unit.</summary>
        private string l_MeasurementName = "";

        /// <summary>Holds the currently represented value on the screen.</summary>
        private double l_DoubleValue = 0;

        /// <summary>
        /// Delegate declaration for event fired when value in the combo box changes.
        /// </summary>
        public delegate void ValueChanged(object sender);

        /// <summary>
        /// Value change event.
        /// </summary>
        public event ValueChanged onValueChanged;

        /// <summary>
        /// Gets or sets type of the input.
        /// </summary>
        /// <returns>Type of the input.</returns>
        [DefaultValue(InputTypes.Numeric), Description("Type of input stored (Numeric or String).")]
        public InputTypes InputType
        {
            get
            {
                return l_InputType;
            }
            set
            {
                this.l_InputType = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of validation used during input.
        /// </summary>
        /// <returns>Type of validation used during input.</returns>
        [DefaultValue(ValidationTypes.AnyValue), Description("Type of validation performed automatically on the input.")]
        public ValidationTypes ValidationType
        {
            get
            {
                return l_ValidationType;
            }
            set
            {
                this.l_ValidationType = value;
            }
        }

        /// <summary>
        /// Gets or sets whether fraction input is allowed or not.
        /// </summary>
        [DefaultValue(false), Description("Set to true if you would like to allow fractions")]
        public bool AllowFractions
        {
            get
            {
                return this.l_AllowFractions;
            }
            set
            {
                this.l_AllowFractions = value;
            }
        }

        /// <summary>
        /// Gets or sets whether zero values are displayed or not.
        /// </summary>
        [DefaultValue(false), Description("True if the zero value is shown as '0'.")]
        public bool ShowZero
        {
            get
            {
                return this.l_ShowZero;
            }
            set
            {
                this.l_ShowZero = value;
            }
        }

        /// <summary>
        /// Gets or sets number of decimal places.
        /// </summary>
        [DefaultValue(3), Description("Number of decimal places displayed.")]
        public int DecimalPlaces
        {
            get
            {
                return this.l_DecimalPlaces;
            }
            set
            {
                this.l_DecimalPlaces = value;
            }
        }

        /// <summary>
        /// Gets or sets the measurement that is attached to the combo box. This value is used
        /// to determine the current units being used.
        /// </summary>
        /// <returns>Measurement name.</returns>
        [DefaultValue(""), Browsable(true), Description("Measurement name for the text box.")]
        public string MeasurementName
        {
            get
            {
                return this.l_MeasurementName;
            }
            set
            {
                this.l_MeasurementName = value;
                // With an unknown measurement or no current unit, scale 1 and offset 0 leave
                // values unconverted.
                Units.Measurement aMeasurement = Units.UnitService.Instance.GetMeasurement(this.l_MeasurementName);
                this.CurrentScale = 1.0;
                this.CurrentOffset = 0.0;

                if (aMeasurement != null)
                {
                    if (aMeasurement.CurrentUnit != null)
                    {
                        this.CurrentScale = aMeasurement.CurrentUnit.Scale;
                        this.CurrentOffset = aMeasurement.CurrentUnit.Offset;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current value represented by the combo box on the user interface,
        /// expressed in the current unit.
        /// </summary>
        /// <returns>Current value represented by the combo box.</returns>
        [DefaultValue(0.0), Browsable(false), Description("Numerical value of the text box.")]
        public double DoubleValue
        {
            get
            {
                return this.l_DoubleValue;
            }
            set
            {
                // Equal non-zero values are skipped to avoid rewriting the text; zero is always
                // rewritten so an empty box can be refreshed.
                if (value != this.l_DoubleValue || value == 0.0)
                {
                    this.l_DoubleValue = value;
                    // Locking stops TextHasChanged from parsing the formatted text back and
                    // raising onValueChanged for a change made in code.
                    l_UpdateLocked = true;
                    UpdateText(this.l_DoubleValue);
                    l_UpdateLocked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current value represented by the combo box in the SI system.
        /// Conversions between the SI unit and the current unit are automatically performed.
        /// </summary>
        [DefaultValue(0.0), Browsable(false), Description("Numerical value of the field in SI system")]
        public double DoubleValueSI
        {
            // Inverse of the setter: display = SI * scale + offset.
            get { return (this.l_DoubleValue - this.CurrentOffset) / this.CurrentScale; }
            set { DoubleValue = value * this.CurrentScale + this.CurrentOffset; }
        }

        #endregion

        //Need to keep track of these specific events
        private System.EventHandler textChangedHandler;

        protected string prevText = "";
        protected int prevPosition = 0;

        /// <summary>
        /// Initializes a new instance of the UnitDropDownCombo class.
        /// </summary>
        public UnitDropDownCombo()
        {
            try
            {
                // Seeds the comparison so the first TextChanged with unchanged text is ignored.
                this.prevText = this.Text;
                this.prevPosition = 0;
                this.textChangedHandler += new System.EventHandler(TextHasChanged);
                this.TextChanged += this.textChangedHandler;
                //re-draw the text box when units are changed
                TorraVia.Units.UnitService.Instance.onUnitSystemChanged += Instance_onUnitSystemChanged;
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                TorraVia.Units.UnitService.Instance.onUnitSystemChanged -= Instance_onUnitSystemChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is called when the input has changed. An input verification is performed.
        /// </summary>
        protected void TextHasChanged(object sender, EventArgs e)
        {
            // Also stops re-entry when the catch block restores prevText.
            if (this.Text == prevText) { return; }
            try
            {
                // Check to make certain the input is ok.
                this.prevPosition = this.SelectionStart;
                // Throws on unparsable or out-of-range input; the catch below then rolls back the
                // text.
                CheckValue();
                this.prevText = this.Text;
                if (!this.l_UpdateLocked && this.l_InputType != InputTypes.Alphanumeric)
                {
                    // Parses with fraction support regardless of AllowFractions; CheckValue above
                    // has already rejected text it does not accept.
                    this.l_DoubleValue = TorraVia.Controls.Utils.ParseFraction(this.Text);
                    int tempPos = this.SelectionStart;
                    // Handlers may rewrite Text, so the caret is restored only if it still fits.
                    if (this.onValueChanged != null) { onValueChanged(this); }
                    if (tempPos <= this.Text.Length) { this.SelectionStart = tempPos; }
                }
            }
            catch
            {
                // The handler is detached so restoring the old text does not run validation again.
                this.TextChanged -= this.textChangedHandler;
                this.Text = "" + prevText;
                this.TextChanged += this.textChangedHandler;

                this.SelectionStart = Math.Max(0, this.prevPosition - 1);
            }
        }

        /// <summary>
        /// Method performs validation of the input.
        /// </summary>
        protected void CheckValue()
        {
            if (this.l_InputType == InputTypes.Alphanumeric) { return; }
            // Partial inputs such as "-", "." or empty are let through so the user can keep
            // typing; "-" is refused for PositiveOrZero only.
            if ((this.Text == "-" && this.ValidationType != ValidationTypes.PositiveOrZero) || this.Text == "." || this.Text == "") { return; }

            foreach (var item in this.Items)
            {
                // Text equal to any list item is accepted as it is, even if not numeric.
                if (this.Text == item.ToString()) { return; }
            }

            double xTemp;
            if (!this.l_AllowFractions)
            {
                xTemp = double.Parse(this.Text);
            }
            else
            {
                xTemp = TorraVia.Controls.Utils.ParseFraction(this.Text);
            }
            switch (this.ValidationType)
            {
                case ValidationTypes.AnyValue:
                    break;
                case ValidationTypes.PositiveOrZero:
                    if (xTemp < 0.0) { throw (new Exception("Non-negative values only")); }
                    break;
                case ValidationTypes.PositiveOrZeroWholeNumber:
                    // Example: 3.0 passes, 3.5 fails since 3.5 - 3 = 0.5, and -1 fails as
                    // negative.
                    if (xTemp < 0.0 || (xTemp - (int)xTemp) != 0.0) { throw (new Exception("Non-negative whole values only")); }
                    break;
            }
        }

        /// <summary>
        /// Method updates units in order to reflect user preference changes.
        /// </summary>
        protected void Instance_onUnitSystemChanged()
        {
            this.l_UpdateLocked = true;
            // Read before the scale is replaced, so the SI value is taken in the old unit.
            double doubleValueSi = this.DoubleValueSI;

            TorraVia.Units.Measurement aMeasurement = TorraVia.Units.UnitService.Instance.GetMeasurement(this.MeasurementName);
            this.CurrentScale = 1.0;
            this.CurrentOffset = 0.0;

            if (aMeasurement != null)
            {
                if (aMeasurement.CurrentUnit != null)
                {
                    this.CurrentScale = aMeasurement.CurrentUnit.Scale;
                    this.CurrentOffset = aMeasurement.CurrentUnit.Offset;
                }
            }
            //Update display logic
            this.l_DoubleValue = doubleValueSi * this.CurrentScale + this.CurrentOffset;
            // An empty box stays empty rather than showing the converted value.
            if (this.Text != "") { this.UpdateText(this.l_DoubleValue); }
            this.l_UpdateLocked = false;
        }

        /// <summary>
        /// Method updates the value displayed in the textbox.
        /// </summary>
        /// <param name="val">new value for the textbox</param>
        protected void UpdateText(double val)
        {
            if (this.IsDisposed == true) { return; }
            string format = "";
            // "0" forces a digit so zero shows as "0"; "#" lets zero format as an empty string.
            if (this.l_ShowZero)
            {
                format = "0";
            }
            else
            {
                format = "#";
            }
            if (this.l_DecimalPlaces == 1) { format += ".#"; }
            if (this.l_DecimalPlaces == 2) { format += ".##"; }
            if (this.l_DecimalPlaces == 3) { format += ".###"; }
            if (this.l_DecimalPlaces == 4) { format += ".####"; }
            // Example with 3 places: 2.5 formats as "2.5", 1.23456 as "1.235". Values of 0 or
            // below give no decimals.
            if (this.l_DecimalPlaces >= 5) { format += ".#####"; }

            int tempPos = this.SelectionStart;
            // Setting Text runs TextHasChanged; callers set l_UpdateLocked first so it is not
            // parsed back as input.
            this.Text = val.ToString(format);
            if (tempPos <= this.Text.Length) { this.SelectionStart = tempPos; }
            this.Invalidate();
        }
    }
}
