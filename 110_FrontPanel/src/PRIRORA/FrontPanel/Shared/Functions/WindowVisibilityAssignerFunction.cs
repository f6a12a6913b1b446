/*
 * Ties a WPF window's visibility to a switch whose LED is on while the window is visible and off
 * otherwise. The starting LED is read from the window at construction, and IsVisibleChanged keeps
 * it current whatever caused the change. Switch input shows, hides or toggles the window.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;



namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class WindowVisibilityAssignerFunction : AssignerFunction
    {
        private readonly Window m_window;

        public WindowVisibilityAssignerFunction(Window window, FunctionId id) : base(id, DisplayAs.DisplayAsSwitch, GetLedValue(window))
        {
            m_window = window;
            m_window.IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Static because it is called in the base constructor call, before m_window is set.
        /// </summary>
        private static LedValueEventArgs GetLedValue(Window window)
        {
            return window.IsVisible ? LedValueEventArgs.On : LedValueEventArgs.Off;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SendToDisplays(GetLedValue(m_window));
        }

        protected override void Input(ValueEventArgs e)
        {
            var switchValue = e as SwitchValueEventArgs;

            if (switchValue != null)
            {
                if (switchValue.SwitchValue == SwitchEventType.On)
                {
                    m_window.Show();
                }
                else if (switchValue.SwitchValue == SwitchEventType.Off)
                {
                    m_window.Hide();
                }
                else if (switchValue.SwitchValue == SwitchEventType.Press)
                {
                    if (m_window.IsVisible)
                    {
                        m_window.Hide();
                    }
                    else
                    {
                        m_window.Show();
                    }
                }
            }
        }
    }
}
