using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Device stand-ins, fixed settings and the emulator's ports are shared: tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here for targets whose runtime library lacks it. The language recognises the
    /// attribute by its full name alone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Robotics.Tests
{
    public static class Ports
    {
        // The TRG0314 data listener holds a pool thread for as long as it is connected, the emulator's
        // workers hold more, and the clients' answers come on pool threads; Mono adds a pool thread
        // only every half second, whatever the minimum, later than the clients' 500 ms wait for an
        // answer: start the threads before the tests.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void EnoughPoolThreads()
        {
            ThreadPool.SetMinThreads(32, 32);
            var started = new CountdownEvent(8);
            for (int i = 0; i < 8; i++)
                ThreadPool.QueueUserWorkItem(_ => { started.Signal(); started.Wait(); });
            // The wait is bounded so that a short pool cannot hang the test run.
            started.Wait(10000);
        }

        /// <summary>A TCP and UDP port on 127.0.0.1 that nothing listens on right now.</summary>
        public static int Free()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped so that the caller can bind the port.
            listener.Stop();
            return port;
        }

        /// <summary>Waits until the condition holds, at most the given time.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // On timeout it returns false rather than throwing, so the assert reports the
                // failure.
                if (clock.ElapsedMilliseconds > timeoutMs)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
