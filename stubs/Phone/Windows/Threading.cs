/*
 * Stand-in for the phone's UI thread (System.Windows.Threading): one queue, pumped by the host,
 * serves Deployment.Current.Dispatcher, DispatcherTimer and the UI thread's SynchronizationContext.
 * Its clock is real time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// Returns nothing, unlike Silverlight's Dispatcher.BeginInvoke, which returns a
        /// DispatcherOperation; this stub also has no CheckAccess.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            UiQueue.Post(a, 0);
        }
    }

    public class DispatcherTimer
    {
        private int _generation;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            _generation++;
            IsEnabled = true;
            Schedule(_generation);
        }

        public void Stop()
        {
            _generation++;
            IsEnabled = false;
        }

        private void Schedule(int generation)
        {
            UiQueue.Post(() =>
            {
                if (generation != _generation)
                {
                    return;
                }
                EventHandler handler = Tick;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
                if (generation == _generation)
                {
                    Schedule(generation);
                }
            }, Interval.TotalMilliseconds);
        }
    }

    /// <summary>The UI thread's work queue, ordered by due time.</summary>
    internal static class UiQueue
    {
        private static readonly object Gate = new object();
        private static readonly SortedDictionary<(double, long), Action> Items = new SortedDictionary<(double, long), Action>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static long _sequence;


        /// <summary>Milliseconds on the UI clock.</summary>
        internal static double Now
        {
            get { return Clock.Elapsed.TotalMilliseconds; }
        }

        /// <summary>Makes the calling thread the UI thread.</summary>
        internal static void Attach()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
        }

        internal static void Post(Action action, double delayMilliseconds)
        {
            lock (Gate)
            {
                Items.Add((Now + delayMilliseconds, _sequence++), action);
            }
        }

        /// <summary>Runs every item that is due, including those they post.</summary>
        internal static void RunDue()
        {
            while (true)
            {
                Action action = null;
                lock (Gate)
                {
                    foreach (var pair in Items)
                    {
                        if (pair.Key.Item1 <= Now)
                        {
                            action = pair.Value;
                            Items.Remove(pair.Key);
                        }
                        break;
                    }
                }
                if (action == null)
                {
                    return;
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Application.RaiseUnhandled(ex);
                }
            }
        }
    }

    /// <summary>The UI thread's SynchronizationContext.</summary>
    internal sealed class UiContext : SynchronizationContext
    {
        /// <summary>
        /// Send is not overridden, so it runs the callback at once on the calling thread, unlike
        /// the UI thread's context in Silverlight, which runs it on the UI thread.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            UiQueue.Post(() => d(state), 0);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
