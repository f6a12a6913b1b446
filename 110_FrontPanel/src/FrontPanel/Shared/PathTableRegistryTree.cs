namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using System.Windows;

    /// <summary>
    /// Maps a window to an assignable control.
    /// </summary>
    /// <remarks>
    /// Provides a window instance between a window and an assigner control, allowing a window
    /// to be shown, hidden, and toggled between visible/hidden from the assigner.
    /// </remarks>
    public class PathTableRegistryTree : AssignerFunction
    {
        /// <summary>
        /// The window stays subscribed for this object's lifetime; the handler is never removed.
        /// </summary>
        private readonly Window versionDisposed;

        /// <summary>
        /// Initializes a new instance of the PathTableRegistryTree class.
        /// </summary>
        /// <param name="urlList">The window.</param>
        /// <param name="cancelInitialized">The default function key.</param>
        public PathTableRegistryTree(Window urlList, FunctionId cancelInitialized)
            : base(cancelInitialized, DisplayAs.Button, PathTableRegistryTree.ExitOptionsAndTestStream(urlList), InputValidity.AlwaysValid, OutputValidity.ShowAll)
        {
            this.versionDisposed = urlList;
            // Visibility changes from anywhere, not only this function, update the LED.
            this.versionDisposed.IsVisibleChanged += this.ListDialogAndTestStream;
        }

        /// <summary>
        /// Converts a window to a LED value.
        /// </summary>
        /// <param name="urlList">The window.</param>
        /// <returns>Returns a LedValueEventArgs reflecting the window IsVisible state.</returns>
        /// <remarks>
        /// A static method used to parse a window, and determine if it's visible or hidden.
        /// Returns an on LED value if it is visible, or an off LED value if it is hidden.
        /// </remarks>
        private static LedValueEventArgs ExitOptionsAndTestStream(Window urlList)
        {
            // The initial LED is read in the base constructor call, before the window field is
            // set.
            if (!urlList.IsVisible)
            {
                return LedValueEventArgs.Off;
            }

            return LedValueEventArgs.On;
        }

        /// <summary>
        /// Handler called when the window is shown or hidden.
        /// </summary>
        /// <param name="urlList">Window object.</param>
        /// <param name="cancelInitialized">Event args.</param>
        private void ListDialogAndTestStream(object urlList, DependencyPropertyChangedEventArgs cancelInitialized)
        {
            // Work out the correct display function, pass it on straight along to our display
            this.SendToDisplays(PathTableRegistryTree.ExitOptionsAndTestStream(this.versionDisposed));
        }

        /// <summary>
        /// Handler for switch events. Processes each switch state and actions appropriately.
        /// </summary>
        /// <param name="e">Event argument.</param>
        /// <remarks>
        /// Responds to switch assigner events, and toggles the window between its hidden and visible states.
        /// </remarks>
        protected override void Input(ValueEventArgs e)
        {
            // Recognise the press, release and toggle switch functions
            SwitchValueEventArgs d = e as SwitchValueEventArgs;
            if (d != null)
            {
                // Press is shown
                if (d.SwitchValue == SwitchEventType.Press)
                {
                    // Press shows and release hides, so a momentary button shows the window only
                    // while held.
                    this.versionDisposed.Show();
                }
                    
                // Release is hidden
                else if (d.SwitchValue == SwitchEventType.Release)
                {
                    this.versionDisposed.Hide();
                }

                // Toggle switches between shown and hidden
                else if (d.SwitchValue == SwitchEventType.Toggle)
                {
                    // Toggle flips the current visibility; the LED follows through the visibility
                    // handler.
                    if (this.versionDisposed.IsVisible)
                    {
                        this.versionDisposed.Hide();
                    }
                    else
                    {
                        this.versionDisposed.Show();
                    }
                }
            }
        }
    }
}
