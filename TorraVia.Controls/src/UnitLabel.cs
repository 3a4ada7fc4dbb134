using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TorraVia.Controls
{
    /// <summary>
    /// UnitLabel extends the DevExpress.XtraEditors.LabelControl by
    /// adding unit-awareness. It is able to use the unit service and display to the user
    /// units in addition to text. Extended properties include type and type of separator
    /// between the primary text and the unit.
    /// </summary>
    [ToolboxItem(true)]
    public class UnitLabel : DevExpress.XtraEditors.LabelControl
    {
        public enum LabelTypes
        {
            UnitOnly,
            TextOnly,
            TextAndUnit
        };

        /// <summary>Holds the label type (Text and unit / Text only / Unit only).</summary>
        private LabelTypes l_LabelType = LabelTypes.TextAndUnit;

        public enum SeparatorTypes
        {
            Brackets,
            Comma,
            Space,
            Dash,
            Doublecolon
        };

        /// <summary>Holds the separator type (Brackets / Comma / Space / Dash / Doublecolon).</summary>
        private SeparatorTypes l_SeparatorType = SeparatorTypes.Comma;

        /// <summary>Holds the name of the measurement attached to this label.</summary>
        private string l_MeasurementName = "";
  
        /// <summary>
        /// Gets or sets the label type (text and unit / text only / unit only)
        /// </summary>
        /// <returns>Label type</returns>
        [DefaultValue(LabelTypes.TextAndUnit), Description("Type of label (Text and unit name,  text only or unit name only).")]
        public LabelTypes LabelType
        {
            get
            {
                return this.l_LabelType;
            }
            set
            {
                this.l_LabelType = value;
                this.UpdateText();
            }
        }

        /// <summary>
        /// Gets or sets the separator type (brackets / comma / space / dash / double colon)
        /// </summary>
        /// <returns>Separator type</returns>
        [DefaultValue(SeparatorTypes.Comma), Description("Type of separator between main text and unit (brackets, comma or space)")]
        public SeparatorTypes SeparatorType
        {
            get
            {
                return this.l_SeparatorType;
            }
            set
            {
                this.l_SeparatorType = value;
                this.UpdateText();
            }
        }

        [DefaultValue(""), Description("Main text (e.g. Length or Thermal Expansion Coefficient)")]
        public string MainText
        {
            get
            {
                return this.l_MainText;
            }
            set
            {
                l_MainText = value;
                this.UpdateText();
            }
        }

        // Holds the text that is drawn on the label.
        private string l_MainText;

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
                this.UpdateText();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the UnitLabel class.
        /// </summary>
        public UnitLabel()
        {
            try
            {
                TorraVia.Units.UnitService.Instance.onUnitSystemChanged += Instance_onUnitSystemChanged;
                //Offset the label from the actual window
                this.Padding = new System.Windows.Forms.Padding(this.Padding.Left + 3, this.Padding.Top, this.Padding.Right, this.Padding.Bottom);
                // The constructor runs before designer properties are set, so this first pass
                // shows the label with its default settings.
                this.UpdateText();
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
        /// Method is called when unit preferences have been changed.
        /// </summary>
        protected void Instance_onUnitSystemChanged()
        {
            this.UpdateText();
        }

        protected void UpdateText()
        {
            string unitName = "";
            // Unknown measurements or ones with no current unit leave the unit part empty.
            Units.Measurement aMeasurement = TorraVia.Units.UnitService.Instance.GetMeasurement(this.l_MeasurementName);
            if (aMeasurement != null)
            {
                if (aMeasurement.CurrentUnit != null)
                {
                    unitName = aMeasurement.CurrentUnit.Symbol;
                }
            }

            try
            {
                switch (this.l_LabelType)
                {
                    case LabelTypes.UnitOnly:
                        break;
                    case LabelTypes.TextOnly:
                        unitName = this.l_MainText;
                        break;
                    case LabelTypes.TextAndUnit:
                        // Example: MainText "Length" with unit "m" gives "Length (m)", "Length,
                        // m", "Length m", "Length - m" or "Length: m".
                        if (this.l_SeparatorType == SeparatorTypes.Brackets) { unitName = " (" + unitName + ")"; }
                        if (this.l_SeparatorType == SeparatorTypes.Comma) { unitName = ", " + unitName; }
                        if (this.l_SeparatorType == SeparatorTypes.Space) { unitName = " " + unitName; }
                        if (this.l_SeparatorType == SeparatorTypes.Dash) { unitName = " - " + unitName; }
                        if (this.l_SeparatorType == SeparatorTypes.Doublecolon) { unitName = ": " + unitName; }

                        unitName = l_MainText + unitName;
                        break;
                }
            }
            catch
            {
                // On any error the label falls back to the main text without the unit.
                unitName = this.l_MainText;
            }

            base.Text = unitName;
        }
    }
}
