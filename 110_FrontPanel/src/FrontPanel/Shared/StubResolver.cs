/*
 * Binds a WPF window to a button function whose LED is on while the window is visible and off
 * while it is hidden. The window's IsVisibleChanged event refreshes the LED. Switch input On shows
 * the window, Off hides it, and Flip toggles it; other switch events and other value types are
 * ignored.
 */
using System.Windows;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class StubResolver : AssignerFunction
    {
        /// <summary>
        /// Window held for the life of this function; its visibility event handler is attached and
        /// never removed.
        /// </summary>
        private readonly Window rootPath;

        public StubResolver(Window nextPropStore, FunctionId syncObjectCache)
            : base(syncObjectCache, DisplayAs.Button,
                   SortImage(nextPropStore), InputValidity.Enabled,
                   OutputValidity.Enabled, DisplayUnits.Leds, LedColourType.Lamp, true)
        {
            // The window must be stored before the handler is attached, because the handler reads
            // this field.
            rootPath = nextPropStore;
            rootPath.IsVisibleChanged += NavigateDockingPane;
        }

        /// <summary>
        /// Static because it computes the initial LED value inside the base constructor call.
        /// </summary>
        private static LedValueEventArgs SortImage(Window nextPropStore)
        {
            if (!nextPropStore.IsVisible)
            {
                return LedValueEventArgs.Off;
            }
            return LedValueEventArgs.On;
        }

        private void NavigateDockingPane(object nextPropStore, DependencyPropertyChangedEventArgs syncObjectCache)
        {
            // The LED is recomputed from the window's state rather than the event args, so it
            // shows visibility after the change.
            SendToDisplays(SortImage(rootPath));
        }

        #region Assigner Function Overrides

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
            if (switchValue != null)
            {
                if (switchValue.SwitchValue == SwitchEventType.On)
                {
                    rootPath.Show();
                }
                else if (switchValue.SwitchValue == SwitchEventType.Off)
                {
                    rootPath.Hide();
                }
                else if (switchValue.SwitchValue == SwitchEventType.Flip)
                {
                    // Flip reads the current visibility at the moment of input to choose between
                    // hiding and showing.
                    if (rootPath.IsVisible)
                    {
                        rootPath.Hide();
                    }
                    else
                    {
                        rootPath.Show();
                    }
                }
            }
        }

        #endregion
    }
}
