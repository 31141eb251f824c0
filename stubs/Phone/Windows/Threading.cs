/*
 * Stand-in for the phone's UI thread (System.Windows.Threading): one queue, pumped by the host,
 * serves Deployment.Current.Dispatcher, DispatcherTimer and the UI thread's SynchronizationContext.
 * Its clock runs with real time; the host may skip ahead while nothing runs in the background.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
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
        private static double _skipped;
        private static long _sequence;

        internal static readonly UiContext Context = new UiContext();

        internal static Thread Thread { get; private set; }

        /// <summary>Milliseconds on the UI clock.</summary>
        internal static double Now
        {
            get { return Clock.Elapsed.TotalMilliseconds + _skipped; }
        }

        /// <summary>Makes the calling thread the UI thread.</summary>
        internal static void Attach()
        {
            Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        internal static void Post(Action action, double delayMilliseconds)
        {
            lock (Gate)
            {
                Items.Add((Now + delayMilliseconds, _sequence++), action);
            }
        }

        /// <summary>Due time of the next item, or null when the queue is empty.</summary>
        internal static double? NextDue
        {
            get
            {
                lock (Gate)
                {
                    foreach (var key in Items.Keys)
                    {
                        return key.Item1;
                    }
                    return null;
                }
            }
        }

        /// <summary>Runs every item that is due, including those they post; returns how many ran.</summary>
        internal static int RunDue()
        {
            int count = 0;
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
                    return count;
                }
                count++;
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

        /// <summary>Moves the clock ahead without waiting.</summary>
        internal static void Skip(double milliseconds)
        {
            if (milliseconds > 0)
            {
                _skipped += milliseconds;
            }
        }
    }

    /// <summary>The UI thread's SynchronizationContext; counts the operations still running.</summary>
    internal sealed class UiContext : SynchronizationContext
    {
        private int _outstanding;

        internal int Outstanding
        {
            get { return Volatile.Read(ref _outstanding); }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            UiQueue.Post(() => d(state), 0);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == UiQueue.Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                UiQueue.Post(() => { d(state); done.Set(); }, 0);
                done.Wait();
            }
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref _outstanding);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _outstanding);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
