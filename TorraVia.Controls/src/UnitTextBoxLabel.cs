/*
 * Combines a UnitTextBox docked left with a UnitLabel docked right in one user control.
 * MeasurementName is pushed to both children. DoubleValue and DoubleValueSI pass straight through
 * to the text box, so its conversion and validation rules apply.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TorraVia.Controls
{
    public class UnitTextBoxLabel : UserControl
    {
		private string l_MeasurementName = "";
		private System.ComponentModel.IContainer components = null;

		[Description("Measurement name for the text box & label.")]
		[DefaultValue("")]
		[Browsable(true)]
		public string MeasurementName
		{
			get { return l_MeasurementName; }
			set
			{
				l_MeasurementName = value;
				// Both children get the same name, so the label and the text box's conversion
				// factors follow one measurement.
				lblUnit.MeasurementName = l_MeasurementName;
				txtInput.MeasurementName = l_MeasurementName;
			}
		}

		[Description("Numerical value of the text box.")]
		[DefaultValue(0.0)]
		[Browsable(false)]
		public double DoubleValue
		{
			get { return txtInput.DoubleValue; }
			set { txtInput.DoubleValue = value; }
		}

		[Description("Numerical value of the field in SI system")]
		[DefaultValue(0.0)]
		[Browsable(false)]
		public double DoubleValueSI
		{
			get { return txtInput.DoubleValueSI; }
			set { txtInput.DoubleValueSI = value; }
		}

		public UnitTextBox txtInput;
		public UnitLabel lblUnit;

		public UnitTextBoxLabel()
		{
			InitializeComponent();
			// The children are created after InitializeComponent and are public fields, so callers
			// can reach txtInput and lblUnit directly.
			this.txtInput = new UnitTextBox();
			txtInput.Parent = this;
			txtInput.Dock = DockStyle.Left;
			this.lblUnit = new UnitLabel();
			lblUnit.Parent = this;
			lblUnit.Dock = DockStyle.Right;
			lblUnit.LabelType = UnitLabel.LabelTypes.UnitOnly;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "UnitTextBoxLabel";
			this.Size = new System.Drawing.Size(115, 25);
			this.ResumeLayout(false);
		}
    }
}
