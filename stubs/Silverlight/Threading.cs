// Stand-in for the Silverlight 5 runtime: the UI thread's dispatcher and a clock that only the host moves,
// in frames of 1/60 s, Silverlight's default frame rate.
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media.Animation;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        readonly object _lock = new object();
        readonly Queue<Action> _work = new Queue<Action>();
        readonly Dictionary<Storyboard, TimeSpan> _running = new Dictionary<Storyboard, TimeSpan>();
        readonly AutoResetEvent _posted = new AutoResetEvent(false);
        int _operations;

        internal static Dispatcher Current { get; private set; } = new Dispatcher();

        // the folder that stands for the application package
        internal static string ApplicationFolder { get; private set; } = AppContext.BaseDirectory;

        internal TimeSpan Now { get; private set; }

        public void BeginInvoke(Action action)
        {
            lock (_lock) _work.Enqueue(action);
            _posted.Set();
        }

        internal static void Reset(string applicationFolder)
        {
            Current = new Dispatcher();
            ApplicationFolder = applicationFolder;
            Install();
        }

        // the host's thread gets the UI thread's SynchronizationContext
        internal static void Install()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Current));
        }

        // frames are drawn 60 times a second; a storyboard ends on the first frame at or after its end
        internal void Schedule(Storyboard storyboard)
        {
            long frame = ((Now + storyboard.Length).Ticks * 60 + TimeSpan.TicksPerSecond - 1) / TimeSpan.TicksPerSecond;
            _running[storyboard] = TimeSpan.FromTicks(frame * TimeSpan.TicksPerSecond / 60);
        }

        /// <summary>Runs the posted work, waiting for the asynchronous operations under way (web replies).</summary>
        internal void RunPending()
        {
            while (true)
            {
                Action next = null;
                lock (_lock)
                {
                    if (_work.Count > 0) next = _work.Dequeue();
                    else if (_operations == 0) return;
                }
                if (next != null) next();
                else if (!_posted.WaitOne(10000)) return;
            }
        }

        /// <summary>Moves the clock, ending each storyboard whose time has come, in order.</summary>
        internal void Advance(TimeSpan span)
        {
            TimeSpan target = Now + span;
            RunPending();
            while (true)
            {
                Storyboard due = null;
                TimeSpan when = target;
                foreach (KeyValuePair<Storyboard, TimeSpan> running in _running)
                {
                    if (running.Value <= when && (due == null || running.Value < when))
                    {
                        due = running.Key;
                        when = running.Value;
                    }
                }
                if (due == null) break;
                Now = when;
                _running.Remove(due);
                due.Finish();
                RunPending();
            }
            Now = target;
        }

        internal void OperationStarted() { Interlocked.Increment(ref _operations); }

        internal void OperationCompleted()
        {
            Interlocked.Decrement(ref _operations);
            _posted.Set();
        }
    }

    class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher) { _dispatcher = dispatcher; }

        public override void Post(SendOrPostCallback d, object state) { _dispatcher.BeginInvoke(() => d(state)); }

        public override void OperationStarted() { _dispatcher.OperationStarted(); }

        public override void OperationCompleted() { _dispatcher.OperationCompleted(); }

        public override SynchronizationContext CreateCopy() { return this; }
    }
}
