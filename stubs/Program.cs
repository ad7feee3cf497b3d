// Stand-ins for the outside hosts that the tunnel client talks to and that can't be had here:
// one program, so that one command starts them all. Each stand-in is a class of its own in this
// folder, started here and stopped when the program is interrupted.
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandIns
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var running = new List<IDisposable>();
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };

            Console.WriteLine("Stand-ins running: {0}", running.Count);
            stop.WaitOne();
            for (int i = running.Count - 1; i >= 0; i--)
            {
                running[i].Dispose();
            }
            return 0;
        }
    }
}
