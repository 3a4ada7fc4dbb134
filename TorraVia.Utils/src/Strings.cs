/*
 * Text helpers for drawing and naming. They measure rendered text with GDI+, convert between floor
 * indices and names such as Ground Floor, 2nd Floor or Basement 1, spot default names made of a
 * base name plus a number, name compass directions, and split camel-case words.
 * FloorIndexFromString maps names from GetIndexedFloorString back to their index for the same
 * naming system.
 */
using System;
using System.Text.RegularExpressions;

namespace TorraVia.Utils
{
	public static class Strings
	{
        public static System.Drawing.SizeF GetStringSize(System.Drawing.Graphics g, double value, System.Drawing.Font aFont)
        {
            // Picks a format by magnitude: 3.14159 is measured as 3.14, 42.37 as 42.4, and 12345.6
            // as 12,346 with the current culture's group separator.
            if (System.Math.Abs(value) < 10)
            {
                return GetStringSize(g, value.ToString("0.##"), aFont);
            }
            if (System.Math.Abs(value) < 100)
            {
                return GetStringSize(g, value.ToString("0.#"), aFont);
            }

            return GetStringSize(g, value.ToString("###,###,###,###,##0"), aFont);
        }

        public static System.Drawing.SizeF GetStringSize(System.Drawing.Graphics g, string s, System.Drawing.Font aFont)
        {
            if (s == "")
            {
                return new System.Drawing.SizeF(0f, 0f);
            }

            System.Drawing.StringFormat aFormat = new System.Drawing.StringFormat();


            System.Drawing.RectangleF rect1 = new System.Drawing.RectangleF(0, 0, 1000, 1000);
            System.Drawing.CharacterRange[] ranges =
               { new System.Drawing.CharacterRange(0, s.Length) };
            System.Drawing.Region[] regions = new System.Drawing.Region[1];


            aFormat.SetMeasurableCharacterRanges(ranges);


            // Measures the whole string inside a 1000 by 1000 layout box. Using Right and Bottom
            // keeps any offset of the glyph bounds from the origin, and one unit is added to each
            // side.
            rect1 = g.MeasureCharacterRanges(s, aFont, rect1, aFormat)[0].GetBounds(g);



            return new System.Drawing.SizeF(rect1.Right + 1, rect1.Bottom + 1);

        }
        public static string GetIndexedFloorString(int Index, int FloorNamingSystem)
        {
            if (Index >= 0)
            {
                return GetFloorStringFromIndex(Index, FloorNamingSystem);
            }
            else
            {
                // Negative indices are basements counted from -1: -1 gives Basement 1, and -3
                // gives Basement 3.
                return GetBasementStringFromIndex(-Index - 1);
            }
        }





        public static string GetFloorStringFromIndex(int FloorIndex, int FloorNamingSystem)
		{
			int IndexForName = FloorIndex;
			// System 0 counts from Ground Floor, so index 1 is 1st Floor. Any other system adds
			// one. System 1 also calls index 0 1st Floor, while other nonzero systems still call
			// it Ground Floor.
			if (FloorNamingSystem != 0)
                IndexForName++; // Lvl1, Lvl2 etc.

            if (FloorIndex == 0 && FloorNamingSystem != 1)
            {
                return "Ground Floor";
            }

            int LastDigit = (int)(IndexForName - 10 * Math.Floor((double)IndexForName / 10));
            string npFloorName = IndexForName.ToString();
            // Numbers ending in 11 to 13 within each hundred take th: 12 gives 12th, 22 gives
            // 22nd, and 113 gives 113th.
            if (LastDigit == 0 || LastDigit >= 4 || (IndexForName % 100 >= 11 && IndexForName % 100 <= 13))
            {
                npFloorName += "th Floor";
            }
            else if (LastDigit == 1)
            {
                npFloorName += "st Floor";
            }
            else if (LastDigit == 2)
            {
                npFloorName += "nd Floor";
            }
            else if (LastDigit == 3)
            {
                npFloorName += "rd Floor";
            }

            return npFloorName;
        }

        public static string GetBasementStringFromIndex(int BasementIndex)
        {
            int TrueNumber = BasementIndex + 1;

            return "Basement " + TrueNumber.ToString();

        }

        public static int FloorIndexFromString(string FloorName, int FloorNamingSystem)
		{
			if (FloorName == "Ground Floor") return 0;

			int result;
			if (FloorName.IndexOf("Floor") > -1)
			{
				int Index = 0;
				// Parses ever longer prefixes, up to four characters, and keeps the last success.
				// For 12th Floor, 1 and 12 parse and 12t stops the loop, giving 12.
				for (int i = 1; i <= 4; i++)
				{
					try
					{
						Index = Int32.Parse(FloorName.Substring(0, i));
					}
					catch
					{
						break;
					}
				}
				result = Index;
				if (FloorNamingSystem != 0) result--; // For Lvl1 Lvl2 etc.
				return result;
			}


			if (FloorName.IndexOf("Basement") > -1)
			{
				// Skips Basement and its space, then negates the number, so Basement 2 gives -2.
				// An unparsable number gives 0.
				string sIndex = FloorName.Substring(9);
				try
				{
					result = -Int32.Parse(sIndex);
				}
				catch
				{
					result = 0;
				}
				return result;
			}

			return 0;
		}

		public static bool isNameGeneric(String Name, String BaseName) 
		{
			if (Name == null) return true;
			if (Name.Length <= BaseName.Length + 1) return false;
			if (Name.Substring(0, BaseName.Length + 1) != BaseName + " ") return false;

			// The remainder keeps its leading space, which Int64.Parse accepts. So Wall 12 with
			// base name Wall is generic, while Wall 1a is not.
			string check = Name.Substring(BaseName.Length);
			try
			{
				long l = Int64.Parse(check);
			}
			catch
			{
				return false;
			}
			return true;

		}

		public static string GetStringFromOrientation(double Orientation)
		{
			// Folds any angle into the range 0 to 360, so -30 becomes 330 and maps to NW. An angle
			// exactly on a sector boundary, such as 67.5, matches no test and returns N.
			double VertAngle = Orientation - Math.Floor(Orientation / 360) * 360;
			if (Math.Abs(VertAngle) < 22.5) return "N";
			if (Math.Abs(VertAngle - 45) < 22.5) return "NE";
			if (Math.Abs(VertAngle - 90) < 22.5) return "E";
			if (Math.Abs(VertAngle - 135) < 22.5) return "SE";
			if (Math.Abs(VertAngle - 180) < 22.5) return "S";
			if (Math.Abs(VertAngle - 225) < 22.5) return "SW";
			if (Math.Abs(VertAngle - 270) < 22.5) return "W";
			if (Math.Abs(VertAngle - 315) < 22.5) return "NW";
			if (Math.Abs(VertAngle - 360) < 22.5) return "N";


			return "N";
		}

		public static string SplitCamelCase(this string str)
		{
			// The inner pass splits a run of non-lowercase characters from a following capitalised
			// word. The outer pass splits a lowercase letter from whatever follows it. For
			// example, HTMLFileName becomes HTML File Name.
			return Regex.Replace(
				Regex.Replace(
					str,
					@"(\P{Ll})(\P{Ll}\p{Ll})",
					"$1 $2"
				),
				@"(\p{Ll})(\P{Ll})",
				"$1 $2"
			);
		}

	}
}
