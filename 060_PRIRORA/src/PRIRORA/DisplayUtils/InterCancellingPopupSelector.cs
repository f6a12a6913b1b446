/*
 * Keeps at most one of the popups it is given open, through one lazily created instance: a new
 * popup closes the current one before opening, the same one does nothing, and null only closes.
 */
using System;

namespace PRIRORA.DisplayUtils
{
    public class InterCancellingPopupSelector
    {
        private IInterCancellingPopup _currentOpenPopup;

        #region Singleton instance

        private static readonly Lazy<InterCancellingPopupSelector> instance = new Lazy<InterCancellingPopupSelector>(() => new InterCancellingPopupSelector());

        public static InterCancellingPopupSelector Instance => instance.Value;

        private InterCancellingPopupSelector()
        {
        }

        #endregion

        public void SetCurrentOpenPopupInstance(IInterCancellingPopup instance)
        {
            if (_currentOpenPopup == instance)
                return;

            _currentOpenPopup?.Close();

            _currentOpenPopup = instance;
            _currentOpenPopup?.Open();
        }
    }
}
