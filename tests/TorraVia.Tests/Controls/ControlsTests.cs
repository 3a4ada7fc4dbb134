/*
 * Builds the program's unit-aware inputs, labels, selectors, lists and panel in code and drives
 * them by setting properties, calling protected handlers through reflection, or pumping messages.
 * It then checks the shown text, SI values, ranges, events and drawn pixels. The shared unit
 * service converts between SI and the current unit, so values set in SI read back in feet once the
 * system is imperial. Each test gets a new instance of the class, whose constructor and Dispose
 * reset that service to metric.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TorraVia.Controls;
using TorraVia.DataStructures.Corners;
using TorraVia.DataStructures.GraphicsObjects;
using TorraVia.Units;
using Xunit;

namespace TorraVia.Tests.Controls
{
	// Runs under xvfb-run: the controls are Windows Forms controls.
	public class ControlsTests : IDisposable
	{
		private readonly UnitService units = UnitService.Instance;

		public ControlsTests()
		{
			// UnitService is one shared instance and several tests switch it to imperial, so each
			// test starts in metric and Dispose puts metric back.
			units.SetUnitSystem("Metric");
		}

		public void Dispose()
		{
			units.SetUnitSystem("Metric");
		}

		private static void Click(Control control)
		{
			// OnClick is protected; calling it through reflection raises Click without showing the
			// control.
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
		}

		private static T Field<T>(object owner, string name)
		{
			// Fetches a named instance field, public or not, for child controls not otherwise
			// reachable; a wrong name ends in a NullReferenceException.
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
		}

		[Fact]
		public void UnitTextBoxShowsSiInCurrentUnitAndFollowsUnitSystem()
		{
			UnitTextBox box = new UnitTextBox { MeasurementName = "Length" };
			int changed = 0;
			box.onValueChanged += s => changed++;
			box.DoubleValueSI = 2.5;
			Assert.Equal("2.5", box.Text);
			// Setting the SI value from code shows 2.5 m but does not raise onValueChanged.
			Assert.Equal(0, changed);

			box.Text = "4";
			Assert.Equal(4.0, box.DoubleValueSI, 9);
			// Typing in metric sets 4 m and raises the event once.
			Assert.Equal(1, changed);

			units.SetUnitSystem("Imperial");
			// 4 m / 0.3048 = 13.1234 ft, shown to three decimals; the stored SI value is
			// unchanged.
			Assert.Equal("13.123", box.Text);
			Assert.Equal(4.0, box.DoubleValueSI, 9);
			box.Text = "10";
			// 10 ft x 0.3048 = 3.048 m.
			Assert.Equal(3.048, box.DoubleValueSI, 6);
		}

		[Fact]
		public void UnitTextBoxUndoesARejectedKey()
		{
			UnitTextBox box = new UnitTextBox { ValidationType = UnitTextBox.ValidationTypes.PositiveOrZero };
			box.Text = "12";
			// A text the validation rejects is undone back to the last accepted text, 12; a lone
			// minus sign fails PositiveOrZero the same way.
			box.Text = "12a";
			Assert.Equal("12", box.Text);
			box.Text = "-";
			Assert.Equal("12", box.Text);
			Assert.Equal(12.0, box.DoubleValue);

			box.AllowFractions = true;
			// With fractions allowed, 11 1/2 is 11 + 0.5, and a leading minus applies to the whole
			// mixed number.
			box.Text = "11 1/2";
			Assert.Equal(11.5, box.DoubleValue);
			Assert.Equal(-11.5, TorraVia.Controls.Utils.ParseFraction("-11 1/2"));
			Assert.Equal(0.75, TorraVia.Controls.Utils.ParseFraction("3/4"));
		}

		[Fact]
		public void SiSettersAddTheUnitOffset()
		{
			Measurement temperature = new Measurement("TestTemperature");
			// The unit shows SI x 1.8 + 32: 100 as 212, 0 as 32, 50 as 122.
			temperature.Add(new Unit("°F", 1.8, 32));
			temperature.SetCurrentUnit("°F");
			units.Measurements.Add(temperature);
			try
			{
				UnitTextBox box = new UnitTextBox { MeasurementName = "TestTemperature" };
				box.DoubleValueSI = 100;
				Assert.Equal("212", box.Text);
				Assert.Equal(100.0, box.DoubleValueSI, 9);

				UnitTextBoxDE boxDE = new UnitTextBoxDE { MeasurementName = "TestTemperature" };
				boxDE.DoubleValueSI = 0;
				Assert.Equal("32", boxDE.Text);

				UnitDropDownCombo combo = new UnitDropDownCombo { MeasurementName = "TestTemperature" };
				combo.DoubleValueSI = 100;
				Assert.Equal("212", combo.Text);

				UnitUpDown upDown = new UnitUpDown { MeasurementName = "TestTemperature" };
				// These bounds are an SI range of 0 to 100 converted the same way.
				Assert.Equal(32m, upDown.Minimum);
				Assert.Equal(212m, upDown.Maximum);
				upDown.DoubleValueSI = 50;
				Assert.Equal(122m, upDown.Value);
			}
			finally
			{
				// The test measurement was added last, so it is removed from the end, even when an
				// assertion fails.
				units.Measurements.RemoveAt(units.Measurements.Count - 1);
			}
		}

		[Fact]
		public void UnitTextBoxDECountsBlankAsZero()
		{
			UnitTextBoxDE box = new UnitTextBoxDE { MeasurementName = "Length" };
			box.DoubleValueSI = 2.5;
			Assert.Equal("2.5", box.Text);
			int changed = 0;
			box.onValueChanged += s => changed++;
			box.Text = "";
			// On the DevExpress box a cleared text reads as 0 and raises onValueChanged once.
			Assert.Equal(0.0, box.DoubleValue);
			Assert.Equal(1, changed);
		}

		[Fact]
		public void UnitDropDownComboTakesListItemsAndWholeNumbersOnly()
		{
			UnitDropDownCombo combo = new UnitDropDownCombo { ValidationType = UnitDropDownCombo.ValidationTypes.PositiveOrZeroWholeNumber };
			combo.Items.Add("Auto");
			combo.Text = "3";
			Assert.Equal(3.0, combo.DoubleValue);
			// 3.5 is refused by the whole-number rule and the text goes back to 3, while Auto
			// passes as an item of the list.
			combo.Text = "3.5";
			Assert.Equal("3", combo.Text);
			combo.Text = "Auto";
			Assert.Equal("Auto", combo.Text);
		}

		[Fact]
		public void UnitLabelShowsTextAndCurrentUnit()
		{
			UnitLabel label = new UnitLabel { LabelType = UnitLabel.LabelTypes.TextAndUnit, SeparatorType = UnitLabel.SeparatorTypes.Brackets, MainText = "Width", MeasurementName = "Length" };
			// Brackets put the current unit in parentheses after the main text, and the label
			// follows a unit-system change.
			Assert.Equal("Width (m)", label.Text);
			units.SetUnitSystem("Imperial");
			Assert.Equal("Width (ft)", label.Text);

			UnitTextBoxLabel pair = new UnitTextBoxLabel { MeasurementName = "Length" };
			pair.DoubleValueSI = 3.048;
			// 3.048 m is 10 ft, and the unit label beside the box shows ft.
			Assert.Equal("10", pair.txtInput.Text);
			Assert.Equal("ft", pair.lblUnit.Text);
		}

		[Fact]
		public void UnitUpDownKeepsValueInRange()
		{
			UnitUpDown upDown = new UnitUpDown { MeasurementName = "Length", MinValueSI = 1, MaxValueSI = 10 };
			upDown.DoubleValueSI = 50;
			// SI values outside 1 to 10 are clamped: 50 to 10 and -5 to 1.
			Assert.Equal(10m, upDown.Value);
			upDown.DoubleValueSI = -5;
			Assert.Equal(1m, upDown.Value);

			units.SetUnitSystem("Imperial");
			// In imperial the bounds and the value convert: 10 m is 32.808 ft and 1 m is 3.281 ft.
			Assert.Equal(32.808m, Math.Round(upDown.Maximum, 3));
			Assert.Equal(3.281m, Math.Round(upDown.Value, 3));
		}

		[Fact]
		public void UnitValueSliderKeepsTextAndTrackBarInStep()
		{
			UnitValueSlider slider = new UnitValueSlider { MeasurementName = "Length", MinValueSI = 0, MaxValueSI = 10 };
			TrackBarControl trackBar = Field<TrackBarControl>(slider, "trackBar");
			UnitTextBox text = Field<UnitTextBox>(slider, "txtInput");
			slider.DoubleValueSI = 4;
			Assert.Equal(40, trackBar.Value);
			slider.DoubleValueSI = 25;
			// 4 m sits at 40 on the track bar; 25 m is above the 10 m maximum, so the bar stops at
			// 100 while the text shows 25.
			Assert.Equal(100, trackBar.Value);
			Assert.Equal("25", text.Text);

			int changed = 0;
			slider.onValueHasChanged += s => changed++;
			trackBar.Value = 30;
			// Moving the bar to 30 gives 3 m, updates the text and raises onValueHasChanged once.
			Assert.Equal(3.0, slider.DoubleValueSI, 9);
			Assert.Equal("3", text.Text);
			Assert.Equal(1, changed);
		}

		[Fact]
		public void UnitValueSliderFollowsUnitSystem()
		{
			UnitValueSlider slider = new UnitValueSlider { MeasurementName = "Length", MinValueSI = 0, MaxValueSI = 10 };
			slider.DoubleValueSI = 2;
			units.SetUnitSystem("Imperial");
			// 2 m shows as 6.562 ft while the SI value stays 2.
			Assert.Equal(6.562, slider.DoubleValue, 3);
			Assert.Equal(2.0, slider.DoubleValueSI, 9);
			slider.DoubleValueSI = 3.048;
			Assert.Equal("10", Field<UnitTextBox>(slider, "txtInput").Text);
		}

		[Fact]
		public void PadlockTogglesItsLock()
		{
			txtUnitPadlock padlock = new txtUnitPadlock();
			int changed = 0;
			padlock.onValueChanged += s => changed++;
			Label lblPadlock = Field<Label>(padlock, "lblPadlock");
			UnitTextBox text = Field<UnitTextBox>(padlock, "txtInput");

			Click(lblPadlock);
			// A click on the padlock label locks it and makes the text read-only, raising
			// onValueChanged.
			Assert.True(padlock.isLocked);
			Assert.True(text.ReadOnly);
			Assert.Equal(1, changed);
			Click(lblPadlock);
			Assert.False(padlock.isLocked);
			Assert.False(text.ReadOnly);

			padlock.EnablePadlock = false;
			Click(lblPadlock);
			Assert.False(padlock.isLocked);
			// With EnablePadlock false the click leaves it unlocked; across the three clicks,
			// onValueChanged ran twice.
			Assert.Equal(2, changed);
		}

		[Fact]
		public void TimedPadlockReportsOnceAfterQuiet()
		{
			txtUnitPadlockTimed padlock = new txtUnitPadlockTimed { TimerInputDelay = 100 };
			int timed = 0;
			padlock.onValueChangedTimed += s => timed++;
			// Two edits land inside the 100 ms delay; messages are pumped for 1.5 s so the timer
			// can fire, and it reports once.
			padlock.Text = "1";
			padlock.Text = "12";
			DateTime end = DateTime.Now.AddSeconds(1.5);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			Assert.Equal(1, timed);
		}

		[Fact]
		public void SelectorsListTheirEntriesOnLoad()
		{
			using (Form form = new Form())
			{
				cboCornerTypeSelectorDE corners = new cboCornerTypeSelectorDE();
				cboArrowHeadSelector arrows = new cboArrowHeadSelector();
				cboArrowHeadSelector arrowsWithBlank = new cboArrowHeadSelector { isShowEmpty = true };
				form.Controls.AddRange(new Control[] { corners, arrows, arrowsWithBlank });
				// The selectors fill their lists on load: empty before Show, filled after it.
				Assert.Equal(0, corners.Properties.Items.Count);
				form.Show();

				Assert.Equal(new[] { "Normal", "Chamfered", "Radiused", "CutOff" }, Enumerable.Range(0, 4).Select(i => corners.Properties.Items[i].Description));
				corners.CornerType = CornerData.CornerType.Radiused;
				// Radiused is the third entry, at index 2.
				Assert.Equal(2, corners.SelectedIndex);
				Assert.Equal(CornerData.CornerType.Radiused, corners.CornerType);

				Assert.Equal(2, arrows.Properties.Items.Count);
				arrows.ArrowStyle = GraphicsObjectData.ArrowEndStyles.Arrow;
				Assert.Equal(GraphicsObjectData.ArrowEndStyles.Arrow, arrows.ArrowStyle);
				arrows.ArrowStyle = GraphicsObjectData.ArrowEndStyles.None;
				Assert.Equal(GraphicsObjectData.ArrowEndStyles.None, arrows.ArrowStyle);

				// isShowEmpty adds a blank entry, giving three items with Arrow at index 2.
				Assert.Equal(3, arrowsWithBlank.Properties.Items.Count);
				arrowsWithBlank.ArrowStyle = GraphicsObjectData.ArrowEndStyles.Arrow;
				Assert.Equal(2, arrowsWithBlank.SelectedIndex);
				Assert.Equal(GraphicsObjectData.ArrowEndStyles.Arrow, arrowsWithBlank.ArrowStyle);
			}
		}

		[Fact]
		public void SeparatorsDrawALineAboveListedItems()
		{
			ListSeparators list = new ListSeparators();
			list.Items.AddRange(new object[] { "a", "b", "c" });
			list.SeparatorIndecies.Add(2);
			DropDownSeparators dropDown = new DropDownSeparators();
			dropDown.Items.AddRange(new object[] { "a", "b", "c" });
			dropDown.SeparatorIndecies.Add(2);
			foreach (ListControl control in new ListControl[] { list, dropDown })
			{
				using (Bitmap bitmap = new Bitmap(50, 60))
				using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
				{
					// Three 20 px rows are drawn through the protected OnDrawItem. The separator
					// before item 2 shows as a gray pixel at y = 39, the row just above it, and
					// none shows above item 1 at y = 19.
					MethodInfo onDrawItem = control.GetType().GetMethod("OnDrawItem", BindingFlags.NonPublic | BindingFlags.Instance);
					for (int i = 0; i < 3; i++)
						onDrawItem.Invoke(control, new object[] { new DrawItemEventArgs(g, SystemFonts.DefaultFont, new Rectangle(0, 20 * i, 50, 20), i, DrawItemState.None, Color.Black, Color.White) });
					Assert.Equal(Color.Gray.ToArgb(), bitmap.GetPixel(25, 39).ToArgb());
					Assert.NotEqual(Color.Gray.ToArgb(), bitmap.GetPixel(25, 19).ToArgb());
				}
			}
		}

		[Fact]
		public void SlidePanelStepsBetweenHeightsAndTogglesCompression()
		{
			SlidePanel panel = new SlidePanel { ControlSize = SlidePanel.ControlSizes.Min };
			// At Min the panel is 20 px high and cannot shrink further.
			Assert.Equal(20, panel.Height);
			Assert.False(panel.cmdDown.Enabled);
			bool? compressed = null;
			panel.onWidthCompressionChanged += c => compressed = c;

			// Each up click steps from Min to Med (264 px) to Max (500 px), where up is disabled.
			Click(panel.cmdUp);
			Assert.Equal(SlidePanel.ControlSizes.Med, panel.ControlSize);
			Assert.Equal(264, panel.Height);
			Click(panel.cmdUp);
			Assert.Equal(500, panel.Height);
			Assert.False(panel.cmdUp.Enabled);

			// The left-right button turns width compression on, reports true and shows image 3.
			Click(panel.cmdLeftRight);
			Assert.True(compressed);
			Assert.Equal(3, panel.cmdLeftRight.ImageIndex);
		}

		[Fact]
		public void PaintedControlsDrawTheirParts()
		{
			ProgressBarSimple bar = new ProgressBarSimple { Size = new Size(100, 10), Value = 25 };
			VerticalLabel label = new VerticalLabel { Size = new Size(30, 120), VerticalText = "Vertical", ForeColor = Color.Black, BackColor = Color.White, Text = "" };
			using (Bitmap barImage = new Bitmap(100, 10))
			using (Bitmap labelImage = new Bitmap(30, 120))
			{
				bar.DrawToBitmap(barImage, new Rectangle(0, 0, 100, 10));
				// At value 25, the pixel at x = 10 is in the green part and the one at x = 60 is
				// in the red rest.
				Assert.Equal(Color.Green.ToArgb(), barImage.GetPixel(10, 5).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), barImage.GetPixel(60, 5).ToArgb());

				label.DrawToBitmap(labelImage, new Rectangle(0, 0, 30, 120));
				var dark = from x in Enumerable.Range(0, 30) from y in Enumerable.Range(0, 120) where labelImage.GetPixel(x, y).GetBrightness() < 0.5f select new Point(x, y);
				Assert.NotEmpty(dark);
				// Dark text pixels spanning more height than width show that the text is drawn
				// vertically.
				Assert.True(dark.Max(p => p.Y) - dark.Min(p => p.Y) > dark.Max(p => p.X) - dark.Min(p => p.X));
			}
		}
	}
}
