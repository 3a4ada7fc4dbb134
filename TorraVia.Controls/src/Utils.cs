using System;

namespace TorraVia.Controls
{
	/// <summary>
	/// General utilities used across the framework
	/// </summary>
	public class Utils
	{
		/// <summary>
		/// Parses a string as a fraction with up to 2 numbers, a whole and a fraction separated by a space in the form "12/12" or "11 1/2"
		/// </summary>
		public static double ParseFraction(string instring)
		{
			// Partial entries typed so far count as zero instead of throwing.
			if (instring == "" || instring == "." || instring == "-") return 0.0;
			// variables
			int idx, idx2;
			double whl = 0.0, num = 0.0, den = 0.0;

			//see if we can't get away without parsing
			if (instring == "") return 0.0;
			if (instring == "-") return 0.0;
		
			//check if there is a whole part
			idx = instring.IndexOf(" ");

			// check if there is a fractional part
			idx2 = instring.IndexOf("/");

			// check if there is no whole number
			if (idx == -1)
			{
				//check if there is a fractional part and no whole
				if (idx2 == -1) whl = double.Parse(instring); // there is no / - normal number
				else
				{
					num = double.Parse(instring.Substring(0, idx2));
					// A trailing "/" leaves den at 0, so "3/" reads as 3.
					if (idx2 != instring.Length - 1) den = double.Parse(instring.Substring(idx2 + 1, instring.Length - idx2 - 1));
				}
			}
			else
			{
				if (idx2 == -1)
				// there is no fractional part
				{
					whl = double.Parse(instring.Substring(0, idx));
					if (idx != instring.Length - 1)
					{
						// In a text such as "12 x", only a number after the space is added to the
						// whole part; when that part does not parse, it counts as zero.
						try { num = double.Parse(instring.Substring(idx + 1, instring.Length - idx - 1)); }
						catch { num = 0; }
					}
				}
				else
				{
					//there is a fractional part and a whole number
					if (idx > 0) whl = double.Parse(instring.Substring(0, idx));
					else whl = 0;
					if(idx != instring.Length-1)
						num = double.Parse(instring.Substring(idx + 1, idx2 - idx -1));
					if (idx2 != instring.Length - 1) den = double.Parse(instring.Substring(idx2 + 1, instring.Length - idx2 - 1));
				}

			}

			// A zero or missing denominator adds the numerator as a plain number rather than
			// dividing.
			if (den <= 0) return whl + num;
			else
			{
				if(whl >= 0) return whl + num / den;
				// For a negative whole part the fraction moves away from zero: "-11 1/2" gives
				// −11.5.
				return whl - num / den;
			}

		}

	}
}
