/*
 * Drives a helper control assigned by name and mirrors that helper's base colour and channel
 * validity onto this function, passing real-valued prepare data to a tempo tap timer. Switch input
 * acts as a small sequence. A Click stores the value returned by the timer's TapInput. A Toggle
 * flashes the LED and, if a value is stored, sends it to the helper. A DoubleClick sets the LED
 * steady and clears the stored value, so a Toggle then sends nothing until the next Click.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Graphics;

namespace GraphicsAssigner
{
    public class ActivatorInvoker : AssignerFunction
    {
        /// <summary>
        /// Flashing LED state, sent on every Toggle even when no value is stored.
        /// </summary>
        private static readonly LedValueEventArgs nodePosition = new LedValueEventArgs(LedStatus.Flashing, LedColourType.None, LedColourType.None);
        /// <summary>
        /// Steady LED state, given to the base as the initial display value and sent again on
        /// DoubleClick, which returns the LED to how it starts.
        /// </summary>
        private static readonly LedValueEventArgs urlLength = new LedValueEventArgs(LedStatus.ON, LedColourType.None, LedColourType.None);

        private readonly AutoEventAssignerControl queryCollection;
        private readonly TempoTapTimer namesHeader;
 
        /// <summary>
        /// Value from the last Click. It is null before the first Click and after a DoubleClick.
        /// </summary>
        private RealValueEventArgs firstLine;

        public ActivatorInvoker(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, string[] containerInstance, string nameHandle, AssignerFunctionLocation firstVersion)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, DisplayAs.FaderLed, urlLength, InputValidity.SingleReadOnly, OutputValidity.SingleReadOnly, DisplayUnits.Analogue, LedColourType.None, true)
        {
            this.AddLegends(containerInstance);
            this.namesHeader = new TempoTapTimer();
            this.queryCollection = new AutoEventAssignerControl(childHandler + "_HelperCtrl", AssignerRegularity.NoGroup, 0, 0);
            ((EventAssignerControl)this.queryCollection).PrepareChanged += this.UpdateRegistry;
            // The PrepareChanged handler is attached before this assignment, so it is already in
            // place when the helper is assigned.
            Assigner.TheAssigner.AssignByName(this.queryCollection, nameHandle, sessionPosition, idInstance, userDataAvailable, firstVersion);
        }

        /// <summary>
        /// The helper's validity decides this function's validity. Only SingleChannel on the helper
        /// makes this function SingleChannel in both directions, and any other value falls back to
        /// read-only.
        /// </summary>
        private void UpdateRegistry(object childHandler, PrepareEventArgs sessionPosition)
        {
            this.SetBaseColour(sessionPosition.BaseColour, true);
            if (sessionPosition.InputValid == InputValidity.SingleChannel)
            {
                this.SetInputValidity(InputValidity.SingleChannel, true);
                this.SetOutputValidity(OutputValidity.SingleChannel, true);
            }
            else
            {
                this.SetInputValidity(InputValidity.SingleReadOnly, true);
                this.SetOutputValidity(OutputValidity.SingleReadOnly, true);
            }
            // Only real prepare data reaches the timer. Other prepare types update colour and
            // validity but are otherwise ignored.
            RealPrepareEventArgs e = sessionPosition as RealPrepareEventArgs;
            if (e != null)
                this.namesHeader.HandlePrepareData(e);
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs s = e as SwitchValueEventArgs;
            if (s == null)
                return;
            switch (s.SwitchValue)
            {
                // Switch event types other than the three below are ignored and change no state.
                default: return;
                case SwitchEventType.Click:
                    this.firstLine = this.namesHeader.TapInput();
                    return;
                case SwitchEventType.Toggle:
                    this.SendToDisplays(nodePosition);
                    RealValueEventArgs p = this.firstLine;
                    if (p != null)
                        this.queryCollection.Send(p);
                    return;
                case SwitchEventType.DoubleClick:
                    this.SendToDisplays(urlLength);
                    this.firstLine = null;
                    return;
            }
        }
    }
}
