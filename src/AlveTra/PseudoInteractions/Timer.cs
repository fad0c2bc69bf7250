using System;
using System.Threading;

namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// Calls Elapsed first after Delay (or Interval when there is no Delay), then every Interval, until stopped
    /// </summary>
    public class Timer
    {
        private System.Threading.Timer mTimer;

        public Timer()
        {
        }

        public Timer(int interval)
        {
            Interval = interval;
        }

        public Func<System.Threading.Tasks.Task> Elapsed { get; set; }
        /// <summary>Milliseconds before the first tick</summary>
        public int Delay { get; set; }
        /// <summary>Milliseconds between ticks</summary>
        public int Interval { get; set; } = 100;

        public void Start()
        {
            Stop();
            mTimer = new System.Threading.Timer(state => Elapsed?.Invoke(), null, Delay > 0 ? Delay : Interval, Interval);
        }

        public void Stop()
        {
            mTimer?.Dispose();
            mTimer = null;
        }
    }
}
