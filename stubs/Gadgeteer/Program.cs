// Stand-in for the .NET Gadgeteer core (namespace Gadgeteer): the program base with its mainboard
// and dispatcher loop, and the timer whose ticks run on that loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Gadgeteer
{
    public abstract class Mainboard
    {
    }

    public class Program
    {
        internal static readonly BlockingCollection<Action> Dispatcher = new BlockingCollection<Action>();

        public static Mainboard Mainboard { get; set; }

        /// <summary>Runs the dispatcher loop; never returns.</summary>
        public void Run()
        {
            foreach (Action action in Dispatcher.GetConsumingEnumerable())
                action();
        }
    }

    public class Timer
    {
        public enum BehaviorType { RunOnce, RunContinuously }

        public delegate void TickEventHandler(Timer timer);

        public event TickEventHandler Tick;

        // Started timers stay referenced, as the dispatcher holds them on the device.
        static readonly List<Timer> started = new List<Timer>();
        readonly int interval;
        readonly BehaviorType behavior;
        System.Threading.Timer timer;

        public Timer(int intervalMilliseconds, BehaviorType behavior)
        {
            interval = intervalMilliseconds;
            this.behavior = behavior;
        }

        public void Start()
        {
            lock (started) started.Add(this);
            timer = new System.Threading.Timer(s => Program.Dispatcher.Add(() => { if (Tick != null) Tick(this); }),
                null, interval, behavior == BehaviorType.RunContinuously ? interval : System.Threading.Timeout.Infinite);
        }
    }
}
