/*
 * Measures elapsed milliseconds between start and stop samples of Stopwatch's timestamp counter.
 * Start clears any previous stop and records the start, and Stop records the end. TotalElapsed and
 * GetCurrentElapsed turn tick differences into milliseconds using a cached frequency. Because this
 * is a struct, a copy keeps its own start and end, so Start and Stop must be called on the same
 * variable.
 */
namespace TorraVia.RenderStructures.Utils
{
    public struct HighPerformanceTimer
    {
        private long _frequency;
        private long _startTime;
        private long _endTime;

        public long Frequency
        {
            get
            {
                // The frequency is read once and cached, with 0 marking it as not yet read.
                if (this._frequency == 0L)
                    HighPerformanceTimer.QueryPerformanceTimer.QueryPerformanceFrequency(out this._frequency);
                return this._frequency;
            }
        }

        public long Start()
        {
            this._endTime = 0L;
            // Sleep(0) gives up the rest of the time slice before the start sample is taken.
            System.Threading.Thread.Sleep(0);
            HighPerformanceTimer.QueryPerformanceTimer.QueryPerformanceCounter(out this._startTime);
            return this._startTime;
        }

        public long Stop()
        {
            HighPerformanceTimer.QueryPerformanceTimer.QueryPerformanceCounter(out this._endTime);
            return this._endTime;
        }

        public double GetCurrentElapsed()
        {
            long lpPerformanceCount = 0;
            HighPerformanceTimer.QueryPerformanceTimer.QueryPerformanceCounter(out lpPerformanceCount);
            // Returns -1 when Start was never called on this value.
            if (this._startTime != 0L)
                return this.ToElapsed(this._startTime, lpPerformanceCount);
            return -1.0;
        }

        public double TotalElapsed
        {
            get
            {
                // While the timer is not stopped, this reports the running time instead.
                if (this._endTime == 0L)
                    return this.GetCurrentElapsed();
                return this.ToElapsed(this._startTime, this._endTime);
            }
        }

        private double ToElapsed(long startTime, long endTime)
        {
            // Example: 5,000,000 ticks at a frequency of 10,000,000 per second gives 500 ms.
            return (double)(endTime - startTime) * 1000.0 / (double)this.Frequency;
        }

        // Stopwatch reads the same high-resolution counter and also runs under Mono.
        private static class QueryPerformanceTimer
        {
            /// <summary>
            /// Always returns true; only the out value matters to callers here.
            /// </summary>
            public static bool QueryPerformanceCounter(out long lpPerformanceCount)
            {
                lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp();
                return true;
            }

            public static bool QueryPerformanceFrequency(out long lpFrequency)
            {
                lpFrequency = System.Diagnostics.Stopwatch.Frequency;
                return true;
            }
        }
    }
}
