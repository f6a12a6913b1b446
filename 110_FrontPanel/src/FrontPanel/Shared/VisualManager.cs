using System.Windows;
using System.Windows.Interop;
using PRIRORA.NetworkTypes;
using PRIRORA.WpfCustomControls;

namespace FrontPanel.Shared
{


    /// <summary>
    /// Visual Manager
    /// </summary>
    /// <remarks>This visual manager renders a WPF window into an HWND which is then placed inside a win forms panel.
    /// The WPF window can communicate with it's giest for the small purpose of battling the woes of event timing</remarks>
    public class VisualManager
    {
        private readonly Window window;

        private readonly WindowHost windowHost;

        private readonly FunctionId functionId;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="window"></param>
        /// <param name="windowHost"></param>
        /// <param name="functionId"></param>
        public VisualManager(Window window, WindowHost windowHost, FunctionId functionId = null)
        {
            this.window = window;          
            this.windowHost = windowHost;
            this.functionId = functionId;
            

            // Start small, grow big
            this.window.Width = 1;
            this.window.Height = 1;

            // Listen for load and show the window regardless
            this.window.Loaded += OnWindowLoaded;            
            // Show is needed so Loaded fires, and the interop handle exists only after that.
            this.window.Show();
        }

        /// <summary>
        /// When window is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed first, so the window is handed to the host only once even if it loads
            // again.
            window.Loaded -= OnWindowLoaded;

            // Set esoteric win forms transparency and resize parent win forms window to fit ourt size
            windowHost.SetGuestWindow(new WindowInteropHelper(window).Handle);
            // The window is hidden after its handle is given to the host, which then owns what is
            // displayed.
            window.Hide();

            if (functionId != null)
            {
                // The new object is not stored. It is created only when a function id was
                // supplied.
                new PathTableRegistryTree(window, functionId);
            }
        }
    }
}
