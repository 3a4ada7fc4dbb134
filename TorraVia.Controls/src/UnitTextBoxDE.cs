/*
 * Keeps a number behind a DevExpress TextEdit, held in the display unit of a named measurement,
 * where displayed = SI * CurrentScale + CurrentOffset. TextHasChanged validates each edit through
 * CheckValue and restores the last accepted text on any exception. Otherwise it parses the text
 * into l_DoubleValue and raises onValueChanged, unless l_UpdateLocked marks the change as written
 * by this class. Blank or whitespace-only text counts as 0. Unit-system changes from UnitService
 * rescale the value so its SI amount is kept, and Dispose removes that subscription.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using TorraVia.DataStructures;
using TorraVia.Units;

using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace TorraVia.Controls
{
	/// <summary>
	/// Provides a text box interface for units
	/// </summary>
	/// 
	[ToolboxItem(true)]
	public class UnitTextBoxDE : TextEdit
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
		[DefaultValue(UnitTextBoxDE.InputTypes.Numeric)]
		public InputTypes InputType { get { return l_InputType; } set { l_InputType = value; } }

		[Description("Type of validation performed automatically on the input.")]
		[DefaultValue(UnitTextBoxDE.ValidationTypes.AnyValue)]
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
				Measurement measurement = UnitService.Instance.GetMeasurement(l_MeasurementName);
				CurrentScale = 1.0; CurrentOffset = 0.0;
				if(measurement != null)
					if(measurement.CurrentUnit != null)
					{
						// Without a measurement or current unit the factors stay 1 and 0; the
						// stored number is not converted, only reinterpreted.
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
				// Every write redraws the text, even when the value is unchanged.
				l_DoubleValue = value;
				//update displayed text
				l_UpdateLocked = true;
				UpdateText(l_DoubleValue);
				l_UpdateLocked = false;
			}
		}

		[Description("Numerical value of the field in SI system")]
		[DefaultValue(0.0)]
		[Browsable(false)]
		public double DoubleValueSI { get { return (l_DoubleValue - CurrentOffset) / CurrentScale; } set { DoubleValue = value * CurrentScale + CurrentOffset; } }

		public UnitTextBoxDE()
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
				// A new delegate for the same method and target compares equal, so this removes
				// the constructor's subscription and the UnitService instance stops referring to
				// this control.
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
				// Whitespace-only text skips validation and counts as 0. prevText becomes empty,
				// so a later rollback restores a blank box, and the value and event follow unless
				// the lock or alphanumeric mode applies.
				if (!Text.Trim().Equals(""))
				{
					prevPosition = this.SelectionStart;
					CheckValue();
					// Set only after CheckValue passes, so a rollback returns to accepted text.
					prevText = Text;
					if (!l_UpdateLocked && l_InputType != InputTypes.Alphanumeric)
					{
						l_DoubleValue = Utils.ParseFraction(this.Text);
						if (onValueChanged != null) onValueChanged(this);
					}
				}
				else
				{
					prevText = "";
					if (!l_UpdateLocked && l_InputType != InputTypes.Alphanumeric)
					{
						l_DoubleValue = 0.0;
						if (onValueChanged != null) onValueChanged(this);
					}
				}
			}
			catch 
			{
				// Any exception above, including one from an onValueChanged subscriber, restores
				// prevText with the handler detached so the restore does not re-enter this method.
				// The caret steps back one: typing 'a' after '12' gives caret 3, then text '12'
				// and caret 2.
				TextChanged -= textChangedHandler;
				Text = prevText;
				TextChanged += textChangedHandler;
				SelectionStart = Math.Max(0, prevPosition - 1);
			}
		}

		protected void CheckValue()
		{
			if (l_InputType == InputTypes.Alphanumeric) return;
			// Only '-' is let through unparsed, and only when negatives are allowed; blank text
			// never arrives here. A lone '.' is rejected by double.Parse, but passes as 0 when
			// AllowFractions sends it to Utils.ParseFraction, and under PositiveOrZero the same
			// holds for '-'.
			if((Text == "-" && ValidationType != ValidationTypes.PositiveOrZero)) return; 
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
		/// DoubleValueSI is read with the old factors before they change, so the SI amount is kept:
		/// displayed 2 at scale 1 becomes 2000 at scale 1000. The lock keeps TextHasChanged from
		/// parsing the rounded text back over the exact value, and blank text stays blank.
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
		/// Digits after the point are capped at five; a count of 0 or below gives an integer. With
		/// 2 places, 3.14159 shows as '3.14'. With ShowZero false, 0 shows as an empty string and
		/// 0.5 as '.5'.
		/// </summary>
		protected void UpdateText(double val)
		{
			string format = "";
			// show zero or not
			if (l_ShowZero) format = "0";
			else format = "#";
			
			// decimal places
			if (l_DecimalPlaces == 1) format += ".#";
			if(l_DecimalPlaces==2) format += ".##";
			if (l_DecimalPlaces == 3) format += ".###";
			if (l_DecimalPlaces == 4) format += ".####";
			if (l_DecimalPlaces >= 5) format += ".#####";

			//do the update
			Text = val.ToString(format);

			Invalidate();
		}
	}
}
