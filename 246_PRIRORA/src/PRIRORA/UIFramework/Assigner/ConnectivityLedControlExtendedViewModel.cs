using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    ///<summary>Basic button assigner control that handles display value, panel brightness, color and open/closed</summary>
    public class ConnectivityLedControlExtendedViewModel : ViewModel
    {
        private readonly string uniqueIdentifier;
		/// <summary>
		/// The default constructor leaves the identifier null, so such instances cannot be told
		/// apart by AssignerUniqueIdentifier.
		/// </summary>
		private bool boolLedState;
        private LedStatus status;

        private LedColourType previousColour;
        private LedColourType mainColour;

        /// <summary>Creates a ConnectivityLedControlExtendedViewModel</summary>
        public ConnectivityLedControlExtendedViewModel()
        {
            
        }

        /// <summary>Creates a ConnectivityLedControlExtendedViewModel</summary>
        /// <param name="uniqueId">Unique identifier, e.g. the name of the control within the same window.</param>
        public ConnectivityLedControlExtendedViewModel(string uniqueId)
        {
            uniqueIdentifier = uniqueId;
        }

        /// <summary>Used by event aggregator to target events and the assigner controls to And specific instances of this view model</summary>
        /// <remarks>Because there may be two or more of this control assigned in the same window, we need to identify each individual I/O</remarks>
        public string AssignerUniqueIdentifier
        {
            get { return uniqueIdentifier; }
        }

        /// <summary>Event fired when IsOn changes</summary>
        public event EventHandler BoolStateChanged;

        /// <summary>The main colour to use for this control</summary>
        public LedColourType MainColour
        {
            get { return mainColour; }
            private set
            {
                if (value == mainColour)
                    return;
                mainColour = value;
                OnPropertyChanged();
            }
        }

        /// <summary>True if the button is currently on, false otherwise</summary>
        public bool BoolLedState
        {
            get { return boolLedState; }
            private set
            {
                if (value == boolLedState)
                    return;
                boolLedState = value;
                OnPropertyChanged();

                // The event is raised only after PropertyChanged and only on a real change, so
                // handlers see the new value already in place.
                var changedEvent = BoolStateChanged;
                if (changedEvent != null)
                    changedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>The status string in the bottom-right corner</summary>
        public LedStatus Status
        {
            get { return status; }
            private set
            {
                if (value == status)
                    return;
                status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Updates the LED colour and state with the given values</summary>
        /// <param name="ledColour">Colour to display</param>
        /// <param name="ledStatus">Brightness</param>
        public void UpdateLedSettings(LedColourType ledColour, LedStatus ledStatus)
        {
            // The result depends on previousColour, which holds the colour shown after the prior call.
            LedColourType displayColour = LedColour.GetDisplayColour(ledColour, previousColour);
            previousColour = displayColour;
            // Any status other than Off counts as on, whatever the brightness.
            BoolLedState = ledStatus != LedStatus.Off;
            MainColour = displayColour;
            // Status is set last, so handlers of the earlier notifications still see the previous
            // status.
            Status = ledStatus;
        }
    }
}
