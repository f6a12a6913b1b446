using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The base of an application's menu windows (the virtual keyboard, the front panel's pop-up
    /// windows). It tells the window when its application is selected for view or left for
    /// another, so a window can close itself when the user moves elsewhere.
    /// </summary>
    public class AppMenuWindow : Window
    {
        public AppMenuWindow()
        {
            Application application = Application.Current;
            if (application != null)
            {
                application.Activated += (sender, e) => OnParentAppSelectedForView(true);
                application.Deactivated += (sender, e) => OnParentAppSelectedForView(false);
            }
        }

        /// <summary>
        /// selectionState is true when the application comes into view, false when the user
        /// selects another.
        /// </summary>
        protected virtual void OnParentAppSelectedForView(bool selectionState)
        {
        }

        /// <summary>
        /// The application's other menu windows that are showing.
        /// </summary>
        protected IEnumerable<AppMenuWindow> AllOtherVisibleWindows()
        {
            Application application = Application.Current;
            if (application == null)
                return Enumerable.Empty<AppMenuWindow>();

            return application.Windows.OfType<AppMenuWindow>().Where(window => window != this && window.IsVisible).ToList();
        }
    }
}
