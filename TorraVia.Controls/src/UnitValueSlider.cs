/*
 * Couples a trackbar and a unit-aware text box so that either one edits a single value, kept in
 * the display unit and converted to SI with the scale and offset of the measurement's current
 * unit. Each edit handler writes the other widget while l_UpdateLocked is set, so the change it
 * causes is not echoed back, then raises onValueHasChanged. The trackbar position maps the SI
 * value linearly between MinValueSI and MaxValueSI, clamped at both ends. A unit system change
 * re-reads scale and offset through MeasurementName and converts the stored value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TorraVia.Units;
using TorraVia.DataStructures;

namespace TorraVia.Controls
{
    [ToolboxItem(true)]
    public partial class UnitValueSlider : UserControl
    {
        public delegate void ValueHasChanged(object sender);
        /// <summary>
        /// Raised only after an edit in the text box or on the trackbar; setting DoubleValue or
        /// DoubleValueSI from code does not raise it, because UpdateText holds the lock.
        /// </summary>
        public event ValueHasChanged onValueHasChanged = null;
        /// <summary>
        /// Set while one widget is being written so that its change handler, fired by that write,
        /// returns at once.
        /// </summary>
        bool l_UpdateLocked = false;

        /// <summary>
        /// Display value = SI value * CurrentScale + CurrentOffset; they stay 1 and 0 when the
        /// measurement has no current unit.
        /// </summary>
        double CurrentScale = 1.0;
        double CurrentOffset = 0.0;

        public UnitValueSlider()
        {
            InitializeComponent();
            trackBar.ValueChanged += trackBar_ValueChanged;
            txtInput.onValueChanged += txtInput_onValueChanged;
            UnitService.Instance.onUnitSystemChanged += Instance_onUnitSystemChanged;
        }

        void Instance_onUnitSystemChanged()
        {
            // The SI value is read with the old scale and offset, then shown in the new unit.
            double val = DoubleValueSI;
            // Reassigning the same name makes the setter fetch the new unit's scale and offset;
            // e.g. 500 shown with scale 1000 is 0.5 SI, which becomes 0.5 under a new scale of 1.
            MeasurementName = l_MeasurementName;
            l_DoubleValue = val * CurrentScale + CurrentOffset;
        }

        void txtInput_onValueChanged(object sender)
        {
            if (!l_UpdateLocked)
            {
                l_UpdateLocked = true;
                // Position is the SI value's fraction of MinValueSI..MaxValueSI, clamped to 0..1
                // and rounded; with an SI range of 0..100 and a trackbar from 0 to 100, 250 gives
                // fraction 2.5, clamped to 1, so position 100.
                trackBar.Value = (int)(Math.Round(trackBar.Properties.Minimum + (trackBar.Properties.Maximum - trackBar.Properties.Minimum) * Math.Min(Math.Max((txtInput.DoubleValueSI - l_MinValueSI) / (l_MaxValueSI - l_MinValueSI), 0), 1)));
                l_DoubleValue = txtInput.DoubleValue;
                if (onValueHasChanged != null)
                    onValueHasChanged(this);
                l_UpdateLocked = false;
            }
        }

        void trackBar_ValueChanged(object sender, EventArgs e)
        {
            if (!l_UpdateLocked)
            {
                l_UpdateLocked = true;
                // Inverse of the text box mapping; position 30 on a 0..100 trackbar over an SI
                // range of 10..60 gives 10 + 50 * 30 / 100 = 25.
                txtInput.DoubleValueSI = l_MinValueSI + (l_MaxValueSI - l_MinValueSI) * (trackBar.Value - trackBar.Properties.Minimum) / (trackBar.Properties.Maximum - trackBar.Properties.Minimum);
                l_DoubleValue = txtInput.DoubleValue;
                // Here the lock is released before the event is raised, unlike in the text box
                // handler.
                l_UpdateLocked = false;
                if (onValueHasChanged != null)
                    onValueHasChanged(this);
            }
        }

        private void UpdateText(double val)
        {
            // Both widgets are written under the lock, so neither handler runs and no event is
            // raised.
            l_UpdateLocked = true;
            txtInput.DoubleValue = val;

            // Converted back to SI so the trackbar is placed the same way as in the text box
            // handler.
            double siVal = (val - CurrentOffset) / CurrentScale;
            trackBar.Value = (int)(Math.Round(trackBar.Properties.Minimum + (trackBar.Properties.Maximum - trackBar.Properties.Minimum) * Math.Min(Math.Max((siVal - l_MinValueSI) / (l_MaxValueSI - l_MinValueSI), 0), 1)));
            l_UpdateLocked = false;
        }

        #region VariableName
        private string l_VariableName = "";
        [Description("Main text (e.g. Length or Thermal Expansion Coefficient)"), DefaultValue("")]

        public string VariableName
        {
            get
            {
                return l_VariableName;
            }
            set
            {
                l_VariableName = value;
                lblName.MainText = l_VariableName;
            }
        }
        #endregion // VariableName

        #region MeasurementName
        private string l_MeasurementName = "";
        [Description("Measurement name."), DefaultValue("")]
        [Browsable(true)]
        public string MeasurementName
        {
            get
            {
                return l_MeasurementName;
            }
            set
            {
                l_MeasurementName = value;
                // Reset first so that a measurement unknown to the unit service, or one without a
                // current unit, leaves values unscaled.
                CurrentScale = 1;
                CurrentOffset = 0;

                // Scale and offset are read here and again on a change of unit system.
                Measurement meas = UnitService.Instance.GetMeasurement(l_MeasurementName);
                if (meas != null)
                    if (meas.CurrentUnit != null)
                    {
                        CurrentScale = meas.CurrentUnit.Scale;
                        CurrentOffset = meas.CurrentUnit.Offset;
                    }
                
                // All three child controls get the same name, so both labels and the text box
                // follow the same unit.
                lblName.MeasurementName = l_MeasurementName;
                txtInput.MeasurementName = l_MeasurementName;
                lblUnit.MeasurementName = l_MeasurementName;
            }
        }
        #endregion // MeasurementName

        #region MaxValueSI
        private double l_MaxValueSI = 100;
        [Description("Maximum value in SI units"), DefaultValue("")]
        [Browsable(true)]
        public double MaxValueSI
        {
            get
            {
                return l_MaxValueSI;
            }
            set
            {
                l_MaxValueSI = value;
            }
        }
        #endregion // MaxValueSI

        #region MinValueSI
        private double l_MinValueSI = 0;
        [Description("Maximum value in SI units"), DefaultValue("")]
        [Browsable(true)]
        public double MinValueSI
        {
            get
            {
                return l_MinValueSI;
            }
            set
            {
                l_MinValueSI = value;
            }
        }
        #endregion // MinValueSI

        #region DoubleValue
        private double l_DoubleValue = 0.0;
        [Description("Numerical value of the text box."), DefaultValue(0.0)]
        [Browsable(false)]
        public double DoubleValue
        {
            get
            {
                return l_DoubleValue;
            }
            set
            {
                l_DoubleValue = value;
                UpdateText(l_DoubleValue);
            }
        }
        #endregion // DoubleValue

        #region DoubleValueSI
        [Description("Numerical value of the field in SI system"), DefaultValue(0.0)]
        [Browsable(false)]
        public double DoubleValueSI
        {
            get
            {
                // Derived from the stored display value rather than stored separately; with scale
                // 1000 and offset 0, 500 reads as 0.5, and setting 0.5 stores 500.
                return (l_DoubleValue - CurrentOffset) / CurrentScale;
            }
            set
            {
                DoubleValue = value * CurrentScale + CurrentOffset;
            }
        }
        #endregion // DoubleValueSI

        #region ToolTipText
        private string l_ToolTipText = "";
        [Description("Text of the tool tip"), DefaultValue("")]
        [Browsable(true)]
        public string ToolTipText
        {
            get
            {
                return l_ToolTipText;
            }
            set
            {
                l_ToolTipText = value;
                // Only the two labels and the trackbar get the tool tip; the text box is not given
                // one.
                toolTipInfo.SetToolTip(lblName, l_ToolTipText);
                toolTipInfo.SetToolTip(lblUnit, l_ToolTipText);
                toolTipInfo.SetToolTip(trackBar, l_ToolTipText);
            }
        }
        #endregion // ToolTipText
    }
}
