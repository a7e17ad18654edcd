// Stand-in for two WPF types, System.Windows.Visibility and
// System.Windows.Threading.DispatcherTimer. WPF does not run on this machine and is not rebuilt:
// this holds only the members the view model uses, compiled into the library.
using System;
using System.Threading;

namespace System.Windows
{
    /// <summary>
    /// Visible comes first, so it is the default value, as in WPF.
    /// </summary>
    public enum Visibility
    {
        Visible,
        Collapsed
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// Raises Tick every Interval from Start until Stop. With no dispatcher here, it ticks on a
    /// timer thread.
    /// </summary>
    public class DispatcherTimer
    {
        private Timer timer;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            timer = new Timer(state => Tick?.Invoke(this, EventArgs.Empty), null, Interval, Interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
