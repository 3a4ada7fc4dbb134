/*
 * Chooses axis limits, a tick step and the number of label decimals for a ChartFX axis from a data
 * range. The range is widened by 2%, a step is picked from its power of ten, and the limits are
 * snapped outward to multiples of that step. The step is then doubled until there are at most ten
 * intervals.
 */
using System;
using SoftwareFX.ChartFX;


namespace TorraVia.Utils
{
    public static class Charts
    {
        public static void ConfigureAxis(double min, double max, SoftwareFX.ChartFX.Axis axis, bool invert)
        {

            if (max == min)
                max += 0.1d;

            if (min <= 0d)
                min *= 1.02d;
            else
                min *= 0.98d;
            if (max >= 0d)
                max *= 1.02d;
            else
                max *= 0.98d;


            // Example: min 0 and max 50 widen to 0 and 51. The decade is round(1.71) - 1 = 1, so
            // the step is 10. The limits snap to 0 and 60, and the labels get 1 decimal.
            double decade = Math.Round(Math.Log10(max - min)) - 1d;
            double step = Math.Pow(10d, decade);

            double Min_A = step * Math.Floor(min / step);
            if (Min_A > min)
                Min_A -= step;
            double Max_A = step * Math.Floor(max / step);
            if (Max_A < max)
                Max_A += step;

            // The limits are already set from the first step, so doubling here only changes the
            // tick spacing.
            while (((max - min) / step) > 10)
            {
                step = step * 2d;
            }

            if (invert)
            {
                axis.Min = Max_A;
                axis.Max = Min_A;
            }
            else
            {
                axis.Min = Min_A;
                axis.Max = Max_A;
            }
            axis.Step = step;

            axis.LabelsFormat.Decimals = GetDecimalsFromStep(step);
        }

        public static int GetDecimalsFromStep(double step)
        {
            if (Math.Abs(step) > 10d)
                return 0;
            else if (Math.Abs(step) > 0.1d)
                return 1;
            else if (Math.Abs(step) > 0.01d)
                return 2;
            else
                return 3;
        }
    }
}
