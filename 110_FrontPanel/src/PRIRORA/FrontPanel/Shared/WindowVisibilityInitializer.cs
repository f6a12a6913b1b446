using System.Windows;
using System.Windows.Interop;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Shared
{
	/// <summary>
	///     Used for initialization of WPF windows to prevent the broken WPF window resizing.
	/// </summary>
	public class WindowVisibilityInitializer
	{
		private readonly Window window;
		private readonly WindowHost windowHost;
		private readonly FunctionId windowVisibilityFunctionId;

		/// <param name="window">Wpf window.</param>
		/// <param name="host">Wpf host containing given wpf window.</param>
		/// <param name="functionId">
		///     If parameter is not null, a <see cref="Functions.WindowVisibilityAssignerFunction" /> object is created and may be
		///     used for
		///     showing/hiding the <paramref name="window" />.
		/// </param>
		public WindowVisibilityInitializer(Window window, WindowHost host, FunctionId functionId = null)
		{
			// The constructor shows the window, so it must run on a thread whose dispatcher owns
			// it.
			PriroraAssert.Assert(System.Windows.Threading.Dispatcher.CurrentDispatcher.CheckAccess());
			this.window = window;
			windowHost = host;
			windowVisibilityFunctionId = functionId;
			// The window starts at 1x1 and is shown so that it gets a native handle before being
			// embedded in the host.
			this.window.Width = 1;
			this.window.Height = 1;
			this.window.Loaded += InitializeWindowHost;
			this.window.Show();
		}

		private void InitializeWindowHost(object sender, RoutedEventArgs e)
		{
			// Unsubscribed first so re-embedding runs only once, even if Loaded fires again.
			window.Loaded -= InitializeWindowHost;
			windowHost.SetGuestWindow(new WindowInteropHelper(window).Handle);
			// Once embedded the window stays hidden until something shows it; with a function id
			// that is the assigner function created below.
			window.Hide();
			if (windowVisibilityFunctionId != null)
			{
				new Functions.WindowVisibilityAssignerFunction(window, windowVisibilityFunctionId);
			}
		}
	}
}
