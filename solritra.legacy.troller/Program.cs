using System;
using System.Threading;
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.trolling;

namespace solritra.legacy.troller
{
    /// <summary>
    /// The troller's start: loads the registered plugin, runs the troll cycles and the heartbeat
    /// until Ctrl+C, then shuts down.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();

            string pluginName = new INIFile(INIFile.configFile).GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "Name");
            Scheduler scheduler = new Scheduler();
            if (!scheduler.initialize(pluginName))
            {
                Console.Error.WriteLine("The scheduling plugin '" + pluginName + "' could not be started. Settings: " + INIFile.configFile);
                return 1;
            }
            scheduler.startMainProcessingCycle();

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            // Under Mono, Console.CancelKeyPress sees Ctrl+C only on a terminal; Mono.Posix's
            // UnixSignal catches SIGINT in the background as well.
            Type unixSignal = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            if (unixSignal != null)
            {
                WaitHandle sigint = (WaitHandle)Activator.CreateInstance(unixSignal, Enum.Parse(unixSignal.Assembly.GetType("Mono.Unix.Native.Signum"), "SIGINT"));
                new Thread(() =>
                {
                    sigint.WaitOne();
                    stop.Set();
                }) { IsBackground = true }.Start();
            }
            stop.WaitOne();

            scheduler.shutDown();
            return 0;
        }
    }
}
