/*
 * Checks that KeyCombination text survives a write and read, that isPressed matches a
 * KeyboardState only when the main key and exactly the required modifiers are down, and that
 * KeyboardDeviceHook filters typed number keys into a comma-separated string that parses the same
 * under German culture.
 */
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using TorraVia.D3D;
using Xunit;

namespace TorraVia.Tests.Graphics
{
	public class KeyboardTests
	{
		[Fact]
		public void KeyCombinationWrittenAsTextReadsBack()
		{
			// Every text that GetAllowedKeys offers must parse to a combination whose ToString
			// gives the same text back.
			foreach (string text in KeyCombination.GetAllowedKeys())
				Assert.Equal(text, KeyCombination.KeyCombinationFromString(text).ToString());
			// A bare Page Down has no modifier: its text must still name a key that reads back.
			Assert.Equal(Keys.PageDown, KeyCombination.KeyCombinationFromString(new KeyCombination(Keys.PageDown).ToString()).MainKey);
			// "Ctrl+F1" is not an accepted form, so parsing returns null instead of throwing.
			Assert.Null(KeyCombination.KeyCombinationFromString("Ctrl+F1"));
		}

		[Fact]
		public void IsPressedNeedsTheMainKeyAndExactlyTheModifiers()
		{
			KeyboardState state = new KeyboardState();
			KeyCombination shiftUp = KeyCombination.KeyCombinationFromString("Shift+Up");
			KeyCombination ctrlShiftUp = KeyCombination.KeyCombinationFromString("Ctrl+Shift+Up");
			// NumPad8 counts as Up: a bare Up matches, while Shift+Up fails because Shift is not
			// down.
			state[Keys.NumPad8] = true;
			Assert.False(shiftUp.isPressed(state));
			Assert.True(new KeyCombination(Keys.Up).isPressed(state));
			// The left shift key satisfies Shift, and Ctrl+Shift+Up still fails because Ctrl is
			// missing.
			state[Keys.LShiftKey] = true;
			Assert.True(shiftUp.isPressed(state));
			Assert.False(ctrlShiftUp.isPressed(state));
			// Adding the right control key makes Shift+Up fail, because an extra modifier breaks
			// the match.
			state[Keys.RControlKey] = true;
			Assert.False(shiftUp.isPressed(state));
			Assert.True(ctrlShiftUp.isPressed(state));
			// Key codes run past the number of key names.
			state[Keys.OemOpenBrackets] = true;
			Assert.True(state[Keys.OemOpenBrackets]);
		}

		[Fact]
		public void TypedNumbersKeepOnlyValidTextAndReadTheSameInAnyCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German culture writes decimals with a comma, so this shows that the parsing ignores
			// the current culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				KeyboardDeviceHook hook = new KeyboardDeviceHook();
				// Trace: 1, then ".", then 5 gives "1.5". The first minus is dropped mid-number,
				// the comma starts a second value, and the next minus is kept. A is ignored, 3 is
				// typed after the second comma, and Back removes it, leaving "1.5,-2,".
				foreach (Keys k in new[] { Keys.D1, Keys.OemPeriod, Keys.NumPad5, Keys.OemMinus, Keys.Oemcomma, Keys.OemMinus, Keys.D2, Keys.A, Keys.Oemcomma, Keys.D3, Keys.Back })
					hook.UpdateNumberString(k);
				Assert.Equal("1.5,-2,", hook.NumberString);
				// The first value is returned and the rest come out through the out parameters;
				// the third slot is empty, so arg3 is NaN.
				Assert.Equal(1.5, hook.GetNumberStringValue(out double arg2, out double arg3));
				Assert.Equal(-2, arg2);
				Assert.True(double.IsNaN(arg3));
			}
			finally
			{
				// The culture is restored in finally so later tests on this thread run in their
				// original culture.
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
