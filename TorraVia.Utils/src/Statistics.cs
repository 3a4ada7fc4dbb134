/*
 * Computes plain and trimmed means of double arrays. GetTruncatedAverage works on a copy: it ranks
 * each value by counting how many eligible values are strictly smaller and strictly larger. It
 * then sets outliers, and non-positive values when requested, to NaN, and averages with
 * GetAverage, which skips NaN.
 */
namespace TorraVia.Utils
{
	public class Statistics
	{
		public static double GetTruncatedAverage(double[] Source, double PercentageDiscarded, bool AcceptOnlyPositive)
		{

			int[] CountGreater = new int[Source.Length];
			int[] CountSmaller = new int[Source.Length];
			double [] Data = (double []) Source.Clone();
			int nActive = 0;

			for (int i=0;i<=Data.Length-1;i++)
			{
				CountGreater[i] = 0;
				CountSmaller[i] = 0;

				if( (AcceptOnlyPositive && Data[i]>0) || AcceptOnlyPositive==false) {
					nActive++;
					for (int j=0;j<=Data.Length-1;j++)
					{
						if (AcceptOnlyPositive && Data[j]<=0) continue;
						if (Data[j]<Data[i]) CountSmaller[i]+=1;
						if (Data[j]>Data[i]) CountGreater[i]+=1;
					}

				}
			}

			for (int i=0;i<=Data.Length-1;i++)
			{
                // A value is dropped when fewer than PercentageDiscarded/2 percent of the eligible
                // values lie below it or above it. With 10 values and 20 percent the threshold is
                // 1, so the minimum and maximum are dropped, along with any ties at either
                // extreme.
                if (CountSmaller[i] < 0.005 * PercentageDiscarded * nActive || CountGreater[i] < 0.005 * PercentageDiscarded * nActive || (AcceptOnlyPositive && Data[i] <= 0))
                {
                    Data[i] = double.NaN;
                }
			}


			return Statistics.GetAverage(Data);

		}

		public static double GetAverage(double[] Source)
		{
			double Avg = 0;
			int nActive = 0;
            for (int i = 0; i <= Source.Length - 1; i++)
            {
                if (!double.IsNaN(Source[i]))
                {
                    Avg += Source[i];
                    nActive += 1;
                }

            }
			// Returns 0 for an empty array or when every entry is NaN.
			if (nActive>0) return Avg / nActive; else return 0;
		}

	}
}
