/*
 * Keeps a number behind a Windows Forms text box, held in the display unit of a named measurement,
 * where displayed = SI * CurrentScale + CurrentOffset. Typing goes through TextHasChanged:
 * CheckValue validates the text, and any exception rolls the text back. Otherwise the text is
 * parsed into l_DoubleValue and onValueChanged is raised. Code that writes the text itself (the
 * DoubleValue setter and unit-system changes) sets l_UpdateLocked around UpdateText, so the
 * rounded text is not parsed back. A UnitService unit-system change rescales the value so its SI
 * amount stays the same, and Dispose drops that subscription.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using TorraVia.DataStructures;
using TorraVia.Units;

namespace TorraVia.Controls
{
	/// <summary>
	/// Provides a text box interface for units
	/// </summary>
	/// 
	[ToolboxItem(true)]
	public class UnitTextBox : TextBox
	{
		public enum InputTypes
		{
			Numeric,
			Alphanumeric
		}
		public enum ValidationTypes
		{
			PositiveOrZero,
			AnyValue
		}

		public delegate void ValueChanged(object sender);

		// Flag for preventing conflicting update loop
		private const double FRACTIONAL_TOLERANCE = 0.000001;
		private bool l_UpdateLocked = false;
		private double CurrentScale = 1.0, CurrentOffset = 0.0;

		private InputTypes l_InputType = InputTypes.Numeric;
		private ValidationTypes l_ValidationType = ValidationTypes.AnyValue;
		private bool l_ShowZero = false;
		private bool l_AllowFractions = false;
		private int l_DecimalPlaces = 3;
		private string l_MeasurementName = "";
		private double l_DoubleValue = 0;
		public event ValueChanged onValueChanged;

		[Description("Type of input stored (Numeric or String).")]
		[DefaultValue(UnitTextBox.InputTypes.Numeric)]
		public InputTypes InputType { get { return l_InputType; } set { l_InputType = value; } }

		[Description("Type of validation performed automatically on the input.")]
		[DefaultValue(UnitTextBox.ValidationTypes.AnyValue)]
		public ValidationTypes ValidationType { get { return l_ValidationType; } set { l_ValidationType = value; } }
		
		[Description("Set to true if you would like to allow fractions")]
		[DefaultValue(false)]
		public bool AllowFractions { get { return l_AllowFractions; } set { l_AllowFractions = value; } }

		[Description("True if the zero value is shown as '0'.")]
		[DefaultValue(false)]
		public bool ShowZero { get { return l_ShowZero; } set { l_ShowZero = value; } }

		[Description("Number of decimal places displayed.")]
		[DefaultValue(3)]
		public int DecimalPlaces { get { return l_DecimalPlaces; } set { l_DecimalPlaces = value; } }

		[Description("Measurement name for the text box.")]
		[DefaultValue("")]
		[Browsable(true)]
		public string MeasurementName { get { return l_MeasurementName; } set
			{ 
				l_MeasurementName = value;
				// If the lookup gives no measurement or no current unit, the factors stay 1 and 0.
				// Only the factors change here; l_DoubleValue and the text keep their number,
				// which is now read in the new unit.
				Measurement measurement = UnitService.Instance.GetMeasurement(l_MeasurementName);
				CurrentScale = 1.0; CurrentOffset = 0.0;
				if(measurement != null)
					if(measurement.CurrentUnit != null)
					{
						CurrentScale = measurement.CurrentUnit.Scale; CurrentOffset = measurement.CurrentUnit.Offset;
					}
			}
		}

		[Description("Numerical value of the text box.")]
		[DefaultValue(0.0)]
		[Browsable(false)]
		public double DoubleValue 
		{ 
			get { return l_DoubleValue; }
			set 
			{
				// Ignores a new value within a relative tolerance of itself, so the text and caret
				// are not reset for no change. For example, stored 2.0 and new 2.000001 differ by
				// 1e-6, which is not above 2.000001e-6, so nothing happens. A new value of 0
				// replaces any nonzero stored value.
				if(Math.Abs(l_DoubleValue - value) > Math.Abs(FRACTIONAL_TOLERANCE * value)) 
				{
					l_DoubleValue = value;

					//update displayed text
					l_UpdateLocked = true;
					UpdateText(l_DoubleValue);
					l_UpdateLocked = false;
				}
			}
		}

		/// <summary>
		/// Example with scale 1.8 and offset 32: setting SI 100 stores 212, and reading gives (212
		/// - 32) / 1.8 = 100.
		/// </summary>
		[Description("Numerical value of the field in SI system")]
		[DefaultValue(0.0)]
		[Browsable(false)]
		public double DoubleValueSI { get { return (l_DoubleValue - CurrentOffset) / CurrentScale; } set { DoubleValue = value * CurrentScale + CurrentOffset; } }

		public UnitTextBox()
		{
			try
			{
				prevText = Text;
				prevPosition = 0;
				textChangedHandler = new System.EventHandler(this.TextHasChanged);
				this.TextChanged += textChangedHandler;
				UnitService.Instance.onUnitSystemChanged += new UnitService.UnitSystemChanged(this.Instance_onUnitSystemChanged);
			}
			catch
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				UnitService.Instance.onUnitSystemChanged -= new UnitService.UnitSystemChanged(this.Instance_onUnitSystemChanged);
			}
			base.Dispose(disposing);
		}

		protected string prevText = "";
		protected int prevPosition = 0;
		
		protected void TextHasChanged(object sender, EventArgs e)
		{
			try
			{
				prevPosition = this.SelectionStart;
				CheckValue();
				// prevText is updated only after CheckValue passes, so a rollback returns to text
				// that was accepted. The partial entries CheckValue lets through then parse as 0
				// below.
				prevText = this.Text;
				if(!l_UpdateLocked && !(l_InputType == InputTypes.Alphanumeric))
				{
					l_DoubleValue = Utils.ParseFraction(this.Text);
					if(onValueChanged != null) onValueChanged(this);
				}
			}
			catch 
			{
				// Any exception above rolls the edit back, including one thrown by an
				// onValueChanged subscriber. The handler is detached so restoring prevText does
				// not re-enter this method. The caret then steps back one: typing 'a' after '12'
				// gives caret 3, the text returns to '12', and the caret goes to 2.
				TextChanged -= textChangedHandler;
				Text = prevText;
				TextChanged += textChangedHandler;
				SelectionStart = Math.Max(0, prevPosition - 1);
			}
		}

		protected void CheckValue()
		{
			if (l_InputType == InputTypes.Alphanumeric) return;
			// Partial entries let typing begin: '', '.', and '-' when negatives are allowed. Under
			// PositiveOrZero, '-' falls through to parsing, where double.Parse rejects it and
			// Utils.ParseFraction, used with AllowFractions, reads it as 0.
			if((Text == "-" && ValidationType != ValidationTypes.PositiveOrZero) || Text == "." ||
				Text == "") return; 
			double val;
			if (!l_AllowFractions) val = double.Parse(Text);
			else val = Utils.ParseFraction(Text);

			switch (ValidationType)
			{
				case ValidationTypes.AnyValue: break;
				case ValidationTypes.PositiveOrZero:
					if(val < 0) throw new Exception("Non-negative values only");
					break;
			}
		}

		private System.EventHandler textChangedHandler;

		/// <summary>
		/// DoubleValueSI is read with the old factors before they are replaced, so the SI amount is
		/// kept: displayed 2 at scale 1 becomes 2000 at scale 1000. The lock stops TextHasChanged
		/// from parsing the rounded text back over the exact value. An empty box stays empty.
		/// </summary>
		protected void Instance_onUnitSystemChanged()
		{
			l_UpdateLocked = true;
			double val = DoubleValueSI;
			Measurement measurement = UnitService.Instance.GetMeasurement(MeasurementName);
			CurrentScale = 1.0; CurrentOffset = 0.0;
			if(measurement != null)
				if(measurement.CurrentUnit != null)
				{
					CurrentScale = measurement.CurrentUnit.Scale; CurrentOffset = measurement.CurrentUnit.Offset;
				}
			l_DoubleValue = val * CurrentScale + CurrentOffset;
			if(Text != "") UpdateText(l_DoubleValue);
			l_UpdateLocked = false;
		}

		/// <summary>
		/// Builds a format of '#' or '0' before the point plus up to DecimalPlaces optional digits,
		/// capped at six; any other count, such as 0, gives an integer. With 3 places, 1.23456
		/// shows as '1.235'. With ShowZero false, 0 shows as an empty string and 0.5 as '.5'. The
		/// caret is restored only if it still fits in the new text.
		/// </summary>
		protected void UpdateText(double val)
		{
			// show zero or not
			string format = "#";
			if (l_ShowZero) format = "0";

			// decimal places
			if (l_DecimalPlaces == 3) format += ".###";
			else if (l_DecimalPlaces >= 6) format += ".######";
			else if (l_DecimalPlaces == 1) format += ".#";
			else if (l_DecimalPlaces == 2) format += ".##";
			else if (l_DecimalPlaces == 4) format += ".####";
			else if (l_DecimalPlaces == 5) format += ".#####";

			//cursor position update
			int curSelection = SelectionStart;

			//do the update
			Text = val.ToString(format);

			//restore cursor position
			if(curSelection < TextLength)
				SelectionStart = curSelection;

			//repaint for safety
			Invalidate();
		}
	}
}
