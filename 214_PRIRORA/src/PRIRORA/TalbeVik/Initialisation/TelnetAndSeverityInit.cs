/*
 * Sets up logging, redirects Console.Out through a MultiWriter, and runs an optional telnet server
 * that can be switched on and off at runtime. InitTelnetAndSeverity must run first, because it
 * creates the trace source and console writer that everything else uses. Telnet is wanted if the
 * caller marked it always enabled, if the platform's config file allows it, or if
 * SetTelnetEnabled(true) was called. UpdateTelnetState compares that wish with whether the server
 * is running and starts or stops it. It is called both from callers and from file-watcher events,
 * so the decision is made under a lock.
 */
namespace PRIRORA.TalbeVik.Initialisation
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using PRIRORA.CmdInterp;
    using Severity;
    using Telnet;
    using TermMan;
    using UtilsLib;
    using Path = System.IO.Path;

    public static class TelnetAndSeverityInit
    {
        public const int FrontPanelTelnetPort = 23;
        public const int ControlRoomCoreTelnetPort = 2323;
        public const int OverviewTelnetPort = 2323;
        public const int AudioServerTelnetPort = 2324;
        public const int MetersDisplayPort = 2326;
        public const int MeterDataManagerPort = 2327;
        public const int ControlSurfacePort = 2328;
        public const int SmallScreenPort = 2329;
        public const int SssPort = 2330;
        public const int TestHarnessPort = 2331;
        public const int MeterBridgePort = 2332;
        public const int HelpBrowserPort = 2333;
        public const int LiveTabletBridgePort = 2334;
        public const int SyslogServerPort = 2335;
        public const int MeterBridgePort2 = 2336;
        public const int MeterBridgePort3 = 2337;
        public const int MeterBridgePort4 = 2338;
        public const int MeterBridgePort5 = 2339;
        public const int MeterBridgeControllerPort = 2440;
        public const int GroupSnoopPort = 2441;
        public const int TinyScreenPort = 2442;
        public const int AutomationMenuPort = 2443;
        public const int EffectsMenuPort = 2444;
        public const int ChannelViewPort1 = 2445;
        public const int ChannelViewPort2 = 2446;
        public const int SetupMenuPort = 2447;
        public const int DscopeManagerPort = 2448;
        public const int AppManagerPort = 2449;
        public const int NetworkIoUpdaterPort = 2450;
        public const int NetworkIoControllerPort = 2451;

        private static SeverityTraceSource s_TraceSource;
        private static MultiWriter s_ConsoleWriter;
        /// <summary>
        /// A null port means no telnet: no reader is installed, and StartTelnetServer only logs a
        /// warning.
        /// </summary>
        private static int? s_TelnetPort;
        private static bool s_TelnetAlwaysEnabled;

        private static readonly object s_Lock = new object();
        private static readonly TelnetWriter s_TelnetWriter = new TelnetWriter();
        private static readonly WriteableReader s_TelnetReader = new WriteableReader();

        private static readonly FileSystemWatcher s_TelnetConfigFileWatcher = new FileSystemWatcher();
        /// <summary>
        /// This stays null until SetTelnetEnabled is first called. UpdateTelnetState treats null as
        /// not enabled and logs it as unknown.
        /// </summary>
        private static bool? s_TelnetEnabledProperty;
        private static bool s_IsTelnetServerRunning;
        private static bool IsEmbedded => ProcessUtil.HardwarePlatform.IsEmbedded();
        /// <summary>
        /// On non-embedded hardware, telnet is on only while EnableTelnet.cfg exists. On embedded
        /// hardware, it is on unless DisableTelnet.cfg exists.
        /// </summary>
        public static bool TelnetEnabledFromFile => !IsEmbedded ? TelnetEnabledFile : !TelnetEnabledFile;

        private static string TelnetModeFile => !IsEmbedded ? "EnableTelnet.cfg" : "DisableTelnet.cfg";
        private static string TelnetConfigFile => Path.Combine(SystemFilePaths.ConfigFileDir, TelnetModeFile);
        private static bool TelnetEnabledFile => File.Exists(TelnetConfigFile);

        public static void SetTelnetEnabled(bool enabled)
        {
            // A null property compares unequal to either value, so the first call always triggers
            // an update, and repeating the same value does nothing.
            if (s_TelnetEnabledProperty != enabled)
            {
                s_TelnetEnabledProperty = enabled;

                UpdateTelnetState("TelnetEnabled changed");
            }
        }

        public static void WaitForOutputToComplete(int timeoutMs)
        {
            // Does nothing if InitTelnetAndSeverity has not yet created the writer.
            s_ConsoleWriter?.WaitForOutputToBeWritten(timeoutMs);
        }
        public static void InitTelnetAndSeverity(string prompt, bool telnetAlwaysEnabled = false, int? port = null, bool readFromConsole = false, string extraLogIdentifier = null)
        {
            // This runs first because it creates s_TraceSource and s_ConsoleWriter, which
            // UpdateTelnetState and StartTelnetServer use.
            s_ConsoleWriter = SetupSeverity("Console Output to Console & Severity", extraLogIdentifier);

            s_TelnetPort = port;

            s_TelnetAlwaysEnabled = telnetAlwaysEnabled;

            // The port must be stored before this call, since the reader is installed only when a
            // port is given.
            SetupTelnetReader(readFromConsole);

            SetupTelnetConfigFileWatcher();

            UpdateTelnetState("InitTelnetAndSeverity called");

            SetupInterp(prompt);
        }

        static MultiWriter SetupSeverity(string multiWriterName, string extraLogIdentifier)
        {
            Singleton<SeveritySetter>.Instance.EarlyInit(SystemFilePaths.BaseLogFileDir, SystemFilePaths.CurrentLogFileDir, extraLogIdentifier);

            // Console.Out is read before SetOut replaces it, so the MultiWriter wraps the original
            // console output rather than itself.
            MultiWriter consoleWriter = new MultiWriter(multiWriterName, Console.Out);

            Console.SetOut(consoleWriter);

            Singleton<SeveritySetter>.Instance.LateInit(consoleWriter);

            s_TraceSource = new SeverityTraceSource(nameof(TelnetAndSeverityInit), SourceLevels.Information);

            MultiWriter.SetTraceSource(new SeverityTraceSource(nameof(MultiWriter)));
            MultiReader.SetTraceSource(new SeverityTraceSource(nameof(MultiReader)));

            return consoleWriter;
        }

        static void SetupTelnetReader(bool readFromConsole)
        {
            if (s_TelnetPort.HasValue)
            {
                if (readFromConsole)
                {
                    // This keeps local console input and adds telnet input beside it. In the else
                    // branch, console input comes only from telnet.
                    Console.SetIn(new MultiReader(Console.In, s_TelnetReader));
                }
                else
                {
                    Console.SetIn(s_TelnetReader);
                }
            }
        }

        static void SetupTelnetConfigFileWatcher()
        {
            if (!Directory.Exists(SystemFilePaths.ConfigFileDir))
            {
                Directory.CreateDirectory(SystemFilePaths.ConfigFileDir);
            }

            s_TelnetConfigFileWatcher.Path = SystemFilePaths.ConfigFileDir;
            s_TelnetConfigFileWatcher.Filter = TelnetModeFile;
            // The watcher filters only on file names, so creating, deleting or renaming the mode
            // file triggers an update, but editing its contents does not.
            s_TelnetConfigFileWatcher.NotifyFilter = NotifyFilters.FileName;

            // These handlers run on watcher threads, which is why UpdateTelnetState takes a lock.
            s_TelnetConfigFileWatcher.Created += (_, _) => UpdateTelnetState("telnet config file created");
            s_TelnetConfigFileWatcher.Deleted += (_, _) => UpdateTelnetState("telnet config file deleted");
            s_TelnetConfigFileWatcher.Renamed += (_, _) => UpdateTelnetState("telnet config file renamed");

            s_TelnetConfigFileWatcher.EnableRaisingEvents = true;
        }

        static void StartTelnetServer()
        {
            if (s_TelnetPort.HasValue)
            {
                s_TraceSource.TraceInformation("Enabling telnet server");
                new TelnetListener(s_TelnetPort.Value);
                s_ConsoleWriter.AddWriter(s_TelnetWriter);
                TelnetListener.SetReader(s_TelnetReader);
                s_IsTelnetServerRunning = true;
            }
            else
            {
                s_TraceSource.TraceEvent(TraceEventType.Warning, 0, "Cannot start telnet: no port specified");
            }
        }

        /// <summary>
        /// The reader is cleared before the listener stops and clients are dropped. The running
        /// flag is cleared even without a port, and StartTelnetServer never sets it in that case.
        /// </summary>
        static void StopTelnetServer()
        {
            if (s_TelnetPort.HasValue)
            {
                s_TraceSource.TraceInformation("disabling telnet server and disconnecting clients");
                TelnetListener.SetReader(null);
                TelnetListener.StopServer();
                TelnetListener.RemoveAllClients();
                s_ConsoleWriter.RemoveWriter(s_TelnetWriter);
            }

            s_IsTelnetServerRunning = false;
        }

        private static void SetupInterp(string title)
        {
            Singleton<Interp>.Instance.SetWriter(s_ConsoleWriter);
            Singleton<Interp>.Instance.RootPrompt = title;
            Singleton<SeveritySetter>.Instance.Add(Singleton<Interp>.Instance.Trace);
        }

        static string TelnetStateStr(bool enabled) => enabled ? "enabled" : "disabled";

        private static void UpdateTelnetState(string what)
        {
            lock (s_Lock)
            {
                var fromFile = TelnetEnabledFromFile;
                // Any one of the three sources is enough. For example, on an embedded device
                // without DisableTelnet.cfg, telnet is on no matter what SetTelnetEnabled says.
                var telnetShouldBeEnabled = s_TelnetAlwaysEnabled || fromFile || s_TelnetEnabledProperty == true;

                s_TraceSource.TraceEvent(TraceEventType.Information, 0, "update telnet state ({0}): {1} (always enabled: {2}) (from file: {3}) (from property: {4})",
                    what,
                    TelnetStateStr(telnetShouldBeEnabled),
                    TelnetStateStr(s_TelnetAlwaysEnabled),
                    TelnetStateStr(fromFile),
                    s_TelnetEnabledProperty.HasValue ? TelnetStateStr(s_TelnetEnabledProperty.Value) : "unknown");

                // The server is started or stopped only when the desired state changes. Without a
                // port the flag stays false, so each update that wants telnet logs the start
                // warning again.
                if (s_IsTelnetServerRunning != telnetShouldBeEnabled)
                {
                    if (telnetShouldBeEnabled)
                    {
                        StartTelnetServer();
                    }
                    else
                    {
                        StopTelnetServer();
                    }
                }
            }
        }
    }
}
