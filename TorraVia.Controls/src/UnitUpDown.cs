/*
 * Wraps a NumericUpDown around a value held in the display unit of a named measurement, where
 * display = SI * CurrentScale + CurrentOffset. The range is stored in SI and turned into Minimum
 * and Maximum whenever the measurement, a bound or the unit system changes. UpdateText writes the
 * value into Value clamped to that range, while l_DoubleValue keeps the unclamped number. Text
 * edits are parsed back into l_DoubleValue and raise onValueHasChanged unless l_UpdateLocked is
 * set.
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
	public class UnitUpDown : NumericUpDown
	{
		public delegate void ValueHasChanged(object sender);

		// Flag for preventing conflicting update loop
		private bool l_UpdateLocked = false;
		private double CurrentScale = 1.0, CurrentOffset = 0.0;

		private string l_MeasurementName = "";
		private double l_MaxValueSI = 100;
		private double l_MinValueSI = 0;
		private double l_DoubleValue = 0;
		public event ValueHasChanged onValueHasChanged;

		[Description("Measurement name for the text box.")]
		[DefaultValue("")]
		[Browsable(true)]
		public string MeasurementName { get { return l_MeasurementName; } set
			{ 
				l_MeasurementName = value;
				Measurement measurement = UnitService.Instance.GetMeasurement(l_MeasurementName);
				CurrentScale = 1.0; CurrentOffset = 0.0;
				if (measurement != null)
					if (measurement.CurrentUnit != null)
					{
						CurrentScale = measurement.CurrentUnit.Scale; CurrentOffset = measurement.CurrentUnit.Offset;
					}

				// Example: SI bounds 0 and 100 at scale 1000 become Minimum 0 and Maximum 100000.
				// UpdateText runs here without the lock, so any TextChanged it causes is handled
				// like an edit.
				Maximum = (decimal)(l_MaxValueSI * CurrentScale + CurrentOffset);
				Minimum = (decimal)(l_MinValueSI * CurrentScale + CurrentOffset);
				UpdateText(l_DoubleValue);
			}
		}

		[Description("Maximum value in SI units")]
		[DefaultValue("")]
		[Browsable(true)]
		public double MaxValueSI
		{
			get { return l_MaxValueSI; }
			set
			{
				l_MaxValueSI = value;
				Maximum = (decimal)(l_MaxValueSI * CurrentScale + CurrentOffset);
				UpdateText(l_DoubleValue);
			}
		}

		[Description("Maximum value in SI units")]
		[DefaultValue("")]
		[Browsable(true)]
		public double MinValueSI
		{
			get { return l_MinValueSI; }
			set
			{
				l_MinValueSI = value;
				Minimum = (decimal)(l_MinValueSI * CurrentScale + CurrentOffset);
				UpdateText(l_DoubleValue);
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
				// Stored unclamped; only the displayed Value is held inside Minimum and Maximum.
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

		public UnitUpDown()
		{
			try
			{
				TextChanged += new EventHandler(this.UnitUpDown_TextChanged);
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

		private void UnitUpDown_TextChanged(object sender, EventArgs e)
		{
			if (!l_UpdateLocked)
			{
				try
				{
					// Reads the text of the second child control. If it does not parse, the old
					// value stays, but onValueHasChanged below is still raised.
					l_DoubleValue = double.Parse(Controls[1].Text);
				}
				catch 
				{

				}
				if (onValueHasChanged != null) onValueHasChanged(this);
			}
		}


		protected void TextHasChanged(object sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// DoubleValueSI is read before the factors change, and the bounds are converted before
		/// UpdateText so the clamp uses the new unit. For example, displayed 2 at scale 1 becomes
		/// 2000 at scale 1000; clamped against the old Maximum of 100, it would show 100.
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

			this.Maximum = (decimal)(l_MaxValueSI * CurrentScale + CurrentOffset);
			this.Minimum = (decimal)(l_MinValueSI * CurrentScale + CurrentOffset);
			UpdateText(l_DoubleValue);

			l_UpdateLocked = false;
		}

		protected void UpdateText(double val)
		{
			// Clamped because NumericUpDown rejects a Value outside Minimum to Maximum. For
			// example, 150 with a range of 0 to 100 shows 100, while l_DoubleValue stays 150.
			this.Value = Math.Min(Math.Max(Minimum, (decimal)val), Maximum);
		}
	}
}
