// Stand-in for Silverlight's dispatcher (System.Windows.Threading): one thread runs the current page's work in order.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private static readonly object gate = new object();
        private static Thread thread;
        private readonly List<KeyValuePair<DateTime, Action>> work = new List<KeyValuePair<DateTime, Action>>();

        /// <summary>
        /// Returns nothing in this stub, while Silverlight's BeginInvoke returns a
        /// DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a) => Post(a, DateTime.UtcNow);

        /// <summary>Queues the action to run when it is due, after the work due before or with it.</summary>
        internal void Post(Action a, DateTime due)
        {
            lock (gate)
            {
                work.Insert(work.FindLastIndex(w => w.Key <= due) + 1, new KeyValuePair<DateTime, Action>(due, a));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Starts the thread that runs Deployment.Current's work; an exception out of it is the application's UnhandledException.</summary>
        internal static void Begin()
        {
            if (thread != null)
                return;
            thread = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        Next()();
                    }
                    catch (Exception e)
                    {
                        Application.Current?.OnUnhandledException(e);
                    }
                }
            }) { IsBackground = true };
            thread.Start();
        }

        private static Action Next()
        {
            lock (gate)
            {
                while (true)
                {
                    List<KeyValuePair<DateTime, Action>> work = Deployment.Current.Dispatcher.work;
                    DateTime now = DateTime.UtcNow;
                    if (work.Count > 0 && work[0].Key <= now)
                    {
                        Action next = work[0].Value;
                        work.RemoveAt(0);
                        return next;
                    }
                    Monitor.Wait(gate, work.Count > 0 ? work[0].Key - now : Timeout.InfiniteTimeSpan);
                }
            }
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        private int runs;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start() => Schedule(++runs);

        public void Stop() => runs++;

        private void Schedule(int run) => dispatcher.Post(() =>
        {
            if (run != runs)
                return;
            Tick?.Invoke(this, EventArgs.Empty);
            Schedule(run);
        }, DateTime.UtcNow + Interval);
    }
}
