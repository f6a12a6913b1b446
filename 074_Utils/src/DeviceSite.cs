/*
 * Keeps application lifecycle flags in static fields and republishes Windows power and session
 * notifications as parameterless static events. The static constructor creates the shutdown
 * progress combiner and subscribes to SystemEvents, swallowing any exception. Callers bracket
 * start-up with BuildAspect and CleanCommand and begin shutdown with CleanStub. SplitWindow sets
 * the final shutting-down flag and raises node with the shutdown source. When the session ends,
 * that handler unsubscribes itself and calls SplitWindow.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PRIRORA.UtilsLib
{
	public static class DeviceSite
	{
		private static PackageService shutDownCombiner;

		private static bool sessionEnding;

		private static bool isInitialising;

		private static bool hasBegunShuttingDown;

		private static bool isShuttingDown;

		public static event EventHandler nameInstance;

		public static event EventHandler handlerHandle;

		public static event EventHandler childOutput;

		public static event EventHandler queryMap;

		public static event EventHandler wrapperInstance;

		public static event EventHandler pathEnabled;

		public static event EventHandler node;

		static DeviceSite()
		{
			try
			{
				// Because the catch is empty, a failure at any step leaves the later subscriptions
				// unmade.
				OnBeginShutDownProgressCombiner = new PackageService();
				SystemEvents.PowerModeChanged += RemoveView;
				SystemEvents.SessionSwitch += BatchBuildNetwork;
				SystemEvents.SessionEnding += NavigateForm;
			}
			catch (Exception)
			{
			}
		}

		public static PackageService OnBeginShutDownProgressCombiner
		{
			get
			{
				return shutDownCombiner;
			}
			private set
			{
				shutDownCombiner = value;
			}
		}

		private static void RemoveView(object sender, PowerModeChangedEventArgs e)
		{
			PowerModes mode = e.Mode;
			// Only Suspend and Resume raise events; every other power mode is ignored.
			if (mode != PowerModes.Resume)
			{
				if (mode == PowerModes.Suspend)
				{
					DeviceSite.nameInstance?.Invoke(null, new EventArgs());
				}
			}
			else
			{
				DeviceSite.handlerHandle?.Invoke(null, new EventArgs());
			}
		}

		private static void BatchBuildNetwork(object sender, SessionSwitchEventArgs e)
		{
			// Only lock and unlock are forwarded; other switch reasons raise nothing.
			switch (e.Reason)
			{
			case SessionSwitchReason.SessionLock:
				childOutput?.Invoke(null, new EventArgs());
				break;
			case SessionSwitchReason.SessionUnlock:
				queryMap?.Invoke(null, new EventArgs());
				break;
			}
		}

		private static void NavigateForm(object sender, SessionEndingEventArgs e)
		{
			sessionEnding = true;
			// Unsubscribing first keeps a repeated SessionEnding from running the shutdown path
			// again.
			SystemEvents.SessionEnding -= NavigateForm;
			SplitWindow(ConditionService.handlerHandle);
		}

		public static bool PublishActivator
		{
			get
			{
				// The result is true once SessionEnding has been seen or the queried system metric
				// is nonzero.
				bool systemShuttingDown = NativeMethods.GetSystemMetrics(8192) != 0;
				return sessionEnding || systemShuttingDown;
			}
		}

		public static bool ApplicationIsInitialising
		{
			get
			{
				return isInitialising;
			}
			private set
			{
				isInitialising = value;
			}
		}

		public static void BuildAspect()
		{
			ApplicationIsInitialising = true;
		}

		public static void CleanCommand()
		{
			ApplicationIsInitialising = false;
			wrapperInstance?.Invoke(null, new EventArgs());
		}

		public static void CleanStub()
		{
			ApplicationHasBegunShuttingDown = true;
			pathEnabled?.Invoke(null, new EventArgs());
			// The flag is set and the event raised before the combiner runs, so handlers already
			// see ApplicationHasBegunShuttingDown as true.
			OnBeginShutDownProgressCombiner.ViewAction();
		}

		public static bool ApplicationHasBegunShuttingDown
		{
			get
			{
				return hasBegunShuttingDown;
			}
			private set
			{
				hasBegunShuttingDown = value;
			}
		}

		public static bool ApplicationIsShuttingDown
		{
			get
			{
				return isShuttingDown;
			}
			private set
			{
				isShuttingDown = value;
			}
		}

		public static void SplitWindow(ConditionService source)
		{
			ApplicationIsShuttingDown = true;
			node?.Invoke(null, new WindowHelper(source));
		}

		/// <summary>
		/// EventArgs for the node event, carrying the ConditionService that started the shutdown.
		/// </summary>
		public class WindowHelper : EventArgs
		{
			private readonly ConditionService source;

			public WindowHelper(ConditionService source)
			{
				this.source = source;
			}

			public ConditionService ShutDownSource => source;
		}

		private static class NativeMethods
		{
			[DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
			internal static extern int GetSystemMetrics(int index);
		}
	}
}
