using System;
using System.IO;
using System.Reflection;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Utility identifying current process options
	/// </summary>
    public static class ProcessUtil
    {
        #region Private Fields

		private static HardwarePlatform m_hardwarePlatform;
		private static SoftwarePlatform m_softwarePlatform;
		private static MacOsVersion m_macOsVersion;

		#endregion

		#region Ctors

	    static ProcessUtil()
	    {
		    // These tool and test families always start as PC/Windows. Later Set* calls can still
		    // change that.
		    if (Options.Options.IsDanteControllerFamily ||
			    Options.Options.IsNetworkIoUpdaterFamily ||
				Options.Options.IsXlDeskFirmwareUpdaterFamily ||
				Options.Options.IsExercisesFamily ||
				Options.Options.IsGroupSnoopFamily ||
				Options.Options.IsDanteDotNetTestFamily ||
				Options.Options.IsDanteUpdateTestFamily ||
				Options.Options.IsATestHarness)
		    {
			    // Default for those dante utilities to run on windows pc rather than be influenced by the mock settings
			    SetHardwarePlatform(HardwarePlatform.PC);
			    SetSoftwarePlatform(SoftwarePlatform.Windows);
		    }
	    }

		#endregion


		#region Public Properties

	    /// <summary>
	    /// Stays at the enum default until set; Unknown is presumably that default, since the
	    /// asserts below check for it.
	    /// </summary>
	    public static HardwarePlatform HardwarePlatform
	    {
		    get => m_hardwarePlatform;
		    private set => m_hardwarePlatform = value;
		}

	    public static void SetHardwarePlatform(HardwarePlatform hardwarePlatform)
	    {
		    HardwarePlatform = hardwarePlatform;
	    }

		public static SoftwarePlatform SoftwarePlatform
	    {
		    get => m_softwarePlatform;
		    private set => m_softwarePlatform = value;
	    }

	    public static string SoftwarePlatformString => SoftwarePlatform.ToString();

	    public static void SetSoftwarePlatform(SoftwarePlatform softwarePlatform)
	    {
		    SoftwarePlatform = softwarePlatform;
	    }

		public static MacOsVersion MacOsVersion
	    {
		    get => m_macOsVersion;
		    private set => m_macOsVersion = value;
	    }
		
		public static string MacOsVersionString => MacOsVersion.ToString();

	    public static void SetMacOsVersion(MacOsVersion macOsVersion)
	    {
		    MacOsVersion = macOsVersion;
	    }

		#endregion


		#region Public Methods

		/// <summary>
		/// Matching is case-insensitive substring search, and "console" is tested before "PC". A
		/// string matching neither leaves earlier values and trips the asserts. A null string
		/// throws.
		/// </summary>
		public static void InitFromProductHardwarePlatform(string productPlatform)
	    {
		    if (productPlatform.IndexOf("console", StringComparison.InvariantCultureIgnoreCase) >= 0)
		    {
			    // A meter bridge string also contains "console", so it must be tested inside that
			    // branch.
			    if (productPlatform.IndexOf("meterbridge", StringComparison.InvariantCultureIgnoreCase) >= 0)
			    {
					SetHardwarePlatform(HardwarePlatform.TempestMeterBridge);
			    }
			    else
			    {
				    SetHardwarePlatform(HardwarePlatform.TempestConsole);
			    }

				SetSoftwarePlatform(SoftwarePlatform.WindowsEmbedded);
		    }
		    else if (productPlatform.IndexOf("PC", StringComparison.InvariantCultureIgnoreCase) >= 0)
		    {
			    SetHardwarePlatform(HardwarePlatform.PC);
				SetSoftwarePlatform(SoftwarePlatform.Windows);
		    }

			// Asserts only report a failure; the platforms may still be Unknown afterwards.
			PriroraAssert.Assert(HardwarePlatform != HardwarePlatform.Unset, "Unable to infer the hardware platform.");
			PriroraAssert.Assert(SoftwarePlatform != SoftwarePlatform.Unset, "Unable to infer the software platform.");
		}

		#endregion

		#region Process

		private static GlobalSettings developmentSettings;
		private static bool developmentSettingsRead;

		/// <summary>
		/// The development settings, read once the software platform is known (the settings file's
		/// folder depends on it); null before that, and when there is no settings file.
		/// </summary>
		private static GlobalSettings DevelopmentSettings
		{
			get
			{
				if (!developmentSettingsRead && SoftwarePlatform != SoftwarePlatform.Unset)
				{
					developmentSettings = GlobalSettingsStore.Load();
					developmentSettingsRead = true;
				}
				return developmentSettings;
			}
		}

		private static Assembly Executable => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

		/// <summary>The folder that holds the executable.</summary>
		public static string ExecutableDirectory =>
			Path.GetDirectoryName(Executable.Location) ?? AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>
		/// The folder of the outer executable: the application the process was started as, also
		/// when this code runs in a host.
		/// </summary>
		public static string OuterExecutableDirectory => AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>The executable's file name without its extension.</summary>
		public static string ExecutableName => Path.GetFileNameWithoutExtension(Executable.Location);

		/// <summary>The executable's name and version, naming where a message or file came from.</summary>
		public static string ExecutableInfoString => ExecutableName + " " + Executable.GetName().Version;

		/// <summary>The executable's file version information (product and file version).</summary>
		public static System.Diagnostics.FileVersionInfo ExecutableVersionInfo => System.Diagnostics.FileVersionInfo.GetVersionInfo(Executable.Location);
		public static string ExecutableFileVersion => ExecutableVersionInfo.FileVersion;

		/// <summary>The id of this process.</summary>
		public static int GetProcessId() => System.Diagnostics.Process.GetCurrentProcess().Id;

		/// <summary>
		/// True when the development settings file (ProcessUtil.cfg, see <see cref="GlobalSettingsStore"/>)
		/// is present: the process runs on a developer's machine.
		/// </summary>
		public static bool IsInDevelopmentMode => DevelopmentSettings != null;

		/// <summary>
		/// True: the development settings are kept in a file (see <see cref="GlobalSettingsStore"/>),
		/// so they can be written back.
		/// </summary>
		public static bool SupportsGlobalSettingsFiles => true;

		/// <summary>
		/// Writes the development settings (the defaults when there is no settings file) to the given
		/// file, or to the standard settings file when the path is null; false when writing failed.
		/// </summary>
		public static bool WriteGlobalSettingsToConfigurationFile(string filePath)
		{
			GlobalSettings settings = DevelopmentSettings ?? new GlobalSettings();
			return filePath == null ? GlobalSettingsStore.Save(settings) : GlobalSettingsStore.SaveBackup(settings, filePath);
		}

		/// <summary>
		/// In development an unhandled exception ends the process so that it is seen; otherwise it is
		/// logged and the work goes on.
		/// </summary>
		public static bool UnhandledExceptionsTerminateProcess => IsInDevelopmentMode;

		/// <summary>
		/// The build types that tag the log file names (dev, research, release); log archiving looks
		/// for the logs of each.
		/// </summary>
		public static readonly string[] BuildTypes = { "Dev", "Research", "Release" };

		/// <summary>The build type that tags this process's log file names.</summary>
		public static string BuildType => IsInDevelopmentMode ? "Dev" : "Release";

		/// <summary>True when the code runs inside a designer instead of the program.</summary>
		public static bool IsInDesignMode =>
			System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime;

		/// <summary>A development switch: behave as if on a console.</summary>
		public static bool PretendOnAConsole => DevelopmentSettings?.PretendOnAConsole ?? false;

		/// <summary>
		/// Whether the embedded console's setup menus are shown: the development switch where there is a
		/// settings file, else on a console.
		/// </summary>
		public static bool ShowEmbeddedSetupMenus => DevelopmentSettings?.ShowEmbeddedSetupMenus ?? IsOnAConsole;

		/// <summary>
		/// Whether the process talks to the DSP: the development switch where there is a settings file,
		/// else on a console.
		/// </summary>
		public static bool ConnectToDsp => DevelopmentSettings?.ConnectToDsp ?? IsOnAConsole;

		/// <summary>
		/// Whether an out-of-date DSP is sent new software: the development switch where there is a
		/// settings file, else on a console.
		/// </summary>
		public static bool DownloadDspCode => DevelopmentSettings?.DownloadDspCode ?? IsOnAConsole;

		/// <summary>
		/// Whether the update files shipped beside the program are read: on a console, where they are
		/// installed.
		/// </summary>
		public static bool AccessUpdateFiles => IsOnAConsole;

		/// <summary>
		/// Whether the front panel windows fill their screens: the development switch where there is a
		/// settings file, else on a console.
		/// </summary>
		public static bool DisplayFullScreen => DevelopmentSettings?.DisplayFullScreen ?? IsOnAConsole;

		/// <summary>
		/// Whether a window whose screen is not found is hidden (and shown again when it is added): on a
		/// console, where each window has its own screen; elsewhere the windows always show.
		/// </summary>
		public static bool HideWindowWhenScreenNotFound => IsOnAConsole;

		/// <summary>A development switch: the mouse on the main window acts as a touch.</summary>
		public static bool ConvertMouseEventsToTouch => DevelopmentSettings?.ConvertMouseEventsToTouch ?? false;

		/// <summary>A development switch: the tablet bridge accepts each tablet that connects, as engineer, without the operator.</summary>
		public static bool AllowTaCoAutoConnectAsEngineer => DevelopmentSettings?.AllowTaCoAutoConnectAsEngineer ?? false;

		/// <summary>True when the software platform is embedded Windows.</summary>
		public static bool IsRunningOnWindowsEmbedded => SoftwarePlatform == SoftwarePlatform.WindowsEmbedded;

		/// <summary>True when the hardware platform is a console (or its meter bridge).</summary>
		public static bool IsOnAConsole =>
			HardwarePlatform == HardwarePlatform.TempestConsole || HardwarePlatform == HardwarePlatform.TempestMeterBridge;

		/// <summary>
		/// True on hardware with the console's own network adapters: a console or meter bridge, or
		/// the embedded Windows those run.
		/// </summary>
		public static bool HasEmbeddedNetworkHardware => IsOnAConsole || IsRunningOnWindowsEmbedded;

		/// <summary>
		/// Whether touch screens get their multi-touch drivers; no file gives a switch that turns
		/// them off.
		/// </summary>
		public static bool EnableMultiTouchDrivers => true;

		/// <summary>
		/// Whether views handle touch events themselves: the multi-touch drivers' touches are not
		/// turned into mouse events, so with the drivers on a touch reaches only its touch handlers.
		/// </summary>
		public static bool ShouldHandleTouchEvents => EnableMultiTouchDrivers;

		/// <summary>
		/// True on the console's own hardware, whose power supplies and network adapters the SNMP agent
		/// reports; elsewhere SNMP stays off.
		/// </summary>
		public static bool SupportsSnmp => IsOnAConsole;

		/// <summary>The name of this machine.</summary>
		public static string MachineName => Environment.MachineName;

		/// <summary>See <see cref="LifetimeManagement.ApplicationIsShuttingDown"/>.</summary>
		public static bool ApplicationIsShuttingDown => LifetimeManagement.ApplicationIsShuttingDown;

		/// <summary>The operating system's name and version.</summary>
		public static string OSVersion => Environment.OSVersion.VersionString;

		/// <summary>The word size this process runs with.</summary>
		public static Architecture Architecture => Environment.Is64BitProcess ? Architecture.Sixtyfour : Architecture.Thirtytwo;

		/// <summary>A path relative to the executable's folder, made absolute.</summary>
		public static string ExecutableRelativePathToAbsolute(string relativePath) =>
			Path.GetFullPath(Path.Combine(ExecutableDirectory, relativePath));

		/// <summary>
		/// One line naming the executable and its version, the machine, the operating system and the
		/// hardware and software platforms, for the head of a log.
		/// </summary>
		public static string GetSystemInformationString() =>
			string.Format("{0} on {1}, {2}, {3} bit, platform {4}/{5}", ExecutableInfoString, MachineName, OSVersion,
				Environment.Is64BitProcess ? 64 : 32, HardwarePlatform, SoftwarePlatform);

		/// <summary>
		/// The product name and build of the embedded Windows this runs on, read from the registry;
		/// "Unknown" (and the failure traced) when it can't be read.
		/// </summary>
		public static string WindowsEmbeddedVersion(System.Diagnostics.TraceSource trace)
		{
			try
			{
				using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
				{
					if (key != null)
					{
						return string.Format("{0} {1}", key.GetValue("ProductName"), key.GetValue("CurrentBuild"));
					}
				}
			}
			catch (Exception e)
			{
				trace?.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WindowsEmbeddedVersion: failed with {0}", e);
			}
			return "Unknown";
		}

		/// <summary>
		/// True when the process runs as a member of the Administrators role; false when it doesn't
		/// or that can't be told.
		/// </summary>
		public static bool IsAdministrator()
		{
			try
			{
				var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
				return new System.Security.Principal.WindowsPrincipal(identity)
					.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion
    }
}
