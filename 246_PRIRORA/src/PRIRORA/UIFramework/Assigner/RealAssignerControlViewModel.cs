using System;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Laws;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A real-valued control (fader, knob, entry field) on a function. Its Value is a
    /// RealValueViewModel: each real prepare of the function sets its law, range and travel, each
    /// real display is stored as the value from the server, and a value the user sets is sent to
    /// the function as a RealValueEventArgs (touch on/off while the user holds the control).
    /// </summary>
    public class RealAssignerControlViewModel : AssignerControlViewModel
    {
        private readonly RealValueViewModel value;
        private RealPrepareEventArgs lastRealPrepareArgs;
        private DisplayAs displayAs;

        public RealAssignerControlViewModel()
        {
            value = BuildRealValueViewModel(false);
            value.RequestSetValue = SendValue;
            AddChildren(value);
        }

        /// <summary>The value, its range and its position along the control's travel.</summary>
        public RealValueViewModel Value
        {
            get { return value; }
        }

        /// <summary>How the function displays its value (from its last prepare).</summary>
        public DisplayAs DisplayAs
        {
            get { return displayAs; }
            private set
            {
                if (value == displayAs)
                    return;
                displayAs = value;
                OnPropertyChanged(nameof(DisplayAs));
                DisplayAsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler DisplayAsChanged;

        /// <summary>The last real prepare of the function, or null while it gave none.</summary>
        public RealPrepareEventArgs LastRealPrepareArgs
        {
            get { return lastRealPrepareArgs; }
            private set
            {
                lastRealPrepareArgs = value;
                LastRealPrepareArgsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler LastRealPrepareArgsChanged;

        public RealPrepareEventArgs GetLastRealPrepareArgs()
        {
            return LastRealPrepareArgs;
        }

        /// <summary>The law the control prefers where it suits the function's prepare.</summary>
        protected ILaw PreferredLaw { get; private set; }

        /// <summary>
        /// Sets the preferred law and maps the value through it from now on (where it suits the
        /// function's prepare).
        /// </summary>
        public void SetPreferredLaw(ILaw law)
        {
            PreferredLaw = law;
            RefreshLaws();
        }

        /// <summary>A value view model that touches the function while the user holds it.</summary>
        protected RealValueViewModel BuildRealValueViewModel(bool serverValueUnclamped)
        {
            return new RealValueViewModel(serverValueUnclamped) { SendTouchSense = SendTouch };
        }

        /// <summary>
        /// Sets the law (the preferred one where it suits), travel and range of a value from a
        /// real prepare.
        /// </summary>
        protected static void ApplyRealPrepareData(RealValueViewModel valueViewModel, RealPrepareEventArgs args, ILaw preferredLaw)
        {
            RefreshValueLaw(valueViewModel, args, preferredLaw);
            valueViewModel.TravelMultiplier = args.TravelMultiplier;
            valueViewModel.InfiniteRotationMode = args.InfiniteRotation;
            valueViewModel.TopDownVerticalTravel = args.TopDownVerticalTravel;
            valueViewModel.SetMinimumAndMaximum(args.TravelMin, args.TravelMax);
        }

        /// <summary>Builds the law of a value again; nothing while no real prepare came.</summary>
        protected static void RefreshValueLaw(RealValueViewModel valueViewModel, RealPrepareEventArgs args, ILaw preferredLaw)
        {
            if (args == null)
                return;
            valueViewModel.Law = LawBuilder.MakeMeALaw(args, RealValueViewModel.MaxControlPosition,
                RealValueViewModel.MinControlPosition, preferredLaw: preferredLaw);
        }

        protected virtual void RefreshLaws()
        {
            RefreshValueLaw(Value, LastRealPrepareArgs, PreferredLaw);
        }

        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            DisplayAs = prepareEventArgs.DisplayAs;
            Value.Reset();
            var realArgs = prepareEventArgs as RealPrepareEventArgs;
            if (realArgs != null)
                ApplyRealPrepareData(Value, realArgs, PreferredLaw);
            LastRealPrepareArgs = realArgs;
            Value.LocalInputValidity = prepareEventArgs.InputValid;
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is RealValueEventArgs realArgs)
                Value.StoreLatestValueFromServer(realArgs.RealValue);
        }

        /// <summary>
        /// Sends a value to the function, as setting the control does; with a linking mode, as an
        /// input value in that mode (absolute or relative).
        /// </summary>
        public void RequestSetInServer(double requestedValue, RealValueLinkingMode? linkingMode = null)
        {
            if (linkingMode.HasValue)
            {
                EventAssignerControl?.Send(new InputRealValueEventArgs(requestedValue, linkingMode.Value));
                return;
            }
            SendValue(requestedValue);
        }

        /// <summary>
        /// Sends a value to the function; dropped while no control is built.
        /// </summary>
        private void SendValue(double newValue)
        {
            EventAssignerControl?.Send(new RealValueEventArgs(newValue));
        }

        /// <summary>Touches the function, as holding the control does (a pressed encoder).</summary>
        public void SendTouchOn()
        {
            SendTouch(true);
        }

        public void SendTouchOff()
        {
            SendTouch(false);
        }

        private void SendTouch(bool touched)
        {
            EventAssignerControl?.Send(touched ? TouchValueEventArgs.TouchOn : TouchValueEventArgs.TouchOff);
        }
    }
}
