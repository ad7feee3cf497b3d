/*
 * Entry point that builds the single tunnel service. It hands the service to the Windows service
 * control manager, or runs it from a console when started interactively. Exceptions from either
 * path are written to the application event log and echoed to the console in interactive mode.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
namespace BradaDor
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static void Main(string[] args)
        {
            EventLog log = new EventLog();
            ServiceBase[] ServicesToRun;
            // The service is constructed before the try block, so exceptions thrown by its
            // constructor bypass the event-log handler below.
            ServicesToRun = new ServiceBase[] { new EvviNoTunnel() };
            try
            {
                // UserInteractive is false when the service control manager launches the process,
                // so only a console or debugger start takes the interactive path.
                if (Environment.UserInteractive)
                {
                    RunInteractive(ServicesToRun);
                }
                else
                {
                    ServiceBase.Run(ServicesToRun);
                }
            }
            catch (Exception ex)
            {
                log.Source = "EvviNo Tunnel";
                log.WriteEntry("Exception : " + ex.Message + " " + ex.StackTrace, EventLogEntryType.Error);
                if (System.Environment.UserInteractive)
                {
                    Console.WriteLine("Exception:" + ex.Message + " " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// OnStart and OnStop are protected, so they are found through reflection as non-public
        /// instance methods of ServiceBase. Invoking them still dispatches to each service's
        /// override. Each service is started with an empty argument array, then stopped after a key
        /// press, and the process pauses for one second before returning.
        /// </summary>
        private static void RunInteractive(ServiceBase[] servicesToRun)
        {
            Console.WriteLine("Services running in interactive mode.");
            Console.WriteLine();

            MethodInfo onStartMethod = typeof(ServiceBase).GetMethod("OnStart",
                BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (ServiceBase service in servicesToRun)
            {
                Console.Write("Starting {0}...", service.ServiceName);
                // OnStart returns once its initialization thread has started, so "Started" can
                // appear before initialization finishes.
                onStartMethod.Invoke(service, new object[] { new string[] { } });
                Console.Write("Started");
            }

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine(
                "Press any key to stop the services and end the " +
                "process...");
            Console.ReadKey();
            Console.WriteLine();

            MethodInfo onStopMethod = typeof(ServiceBase).GetMethod("OnStop",
                BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (ServiceBase service in servicesToRun)
            {
                Console.Write("Stopping {0}...", service.ServiceName);
                onStopMethod.Invoke(service, null);
                Console.WriteLine("Stopped");
            }

            Console.WriteLine("All services stopped.");
            Thread.Sleep(1000);
        }


    }
}
