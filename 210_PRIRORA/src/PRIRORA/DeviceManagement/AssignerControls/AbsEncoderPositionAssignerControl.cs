/*
 * Turns absolute encoder positions into real function values and forwards them, while mirroring
 * preparation state onto an optional LED and any attached displayers. Prepare must run first: it
 * lights the LED, records the last preparation and builds the law that HandleEvent uses, through
 * EncoderPosToFunctionValue, to map positions in the range 0 to maxInputValue. Display and Prepare
 * fan out to the same displayers list. That list holds the given LED displayers plus at most one
 * bitmap legend displayer, and it is null whenever it would be empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    public class AbsEncoderPositionAssignerControl : TileInputAssignerControl, IHandlesTileDisconnect
    {
        private static SeverityTraceSource s_trace =
            new SeverityTraceSource("AbsEncoderPositionAssignerControl", System.Diagnostics.SourceLevels.Warning);

        private const int MinInputValue = 0;
        private readonly int maxInputValue;
        private readonly List<IDisplayer> displayers;
        /// <summary>
        /// Clone of the last distinct preparation; it is null until Prepare has run, and
        /// HandleEvent reports that case as an error.
        /// </summary>
        private PrepareEventArgs lastPrepareArgs;

        /// <summary>
        /// Cached On arguments, reused on every Prepare to light the LED.
        /// </summary>
        private static readonly LedValueEventArgs s_ledOn = LedValueEventArgs.On;

        private readonly LedAssignerOutputHandler ledHandler;
        private PRIRORA.TalbeVik.Laws.ILaw law;

        private int encoderPosition;

        /// <summary>
        /// Chains through the single-display overload with no LED and no displays, so ledHandler
        /// and displayers both end up null.
        /// </summary>
        public AbsEncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput tileInput, int maxInputValue)
            : this(name, regularity, regular, index, tileInput, maxInputValue, tileLed: null, bitmapDisplay: null, ledDisplay: null)
        {
        }

        /// <summary>
        /// Wraps each single display in a one-element array, or passes null, so that the list
        /// overload does all the real setup.
        /// </summary>
        public AbsEncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput tileInput, int maxInputValue,
            IO.Leds.TileLed tileLed = null,
            IDisplaysLegendOrValue bitmapDisplay = null,
            IDisplayer ledDisplay = null)
            : this(name, regularity, regular, index, tileInput, maxInputValue, tileLed,
                   bitmapDisplay == null ? null : new IDisplaysLegendOrValue[] { bitmapDisplay },
                   ledDisplay == null ? null : new IDisplayer[] { ledDisplay })
        {
        }

        public AbsEncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput tileInput, int maxInputValue,
            IO.Leds.TileLed tileLed = null,
            IEnumerable<IDisplaysLegendOrValue> bitmapDisplays = null,
            IEnumerable<IDisplayer> ledDisplays = null)
            : base(name, regularity, regular, index, tileInput)
        {
            this.maxInputValue = maxInputValue;
            if (tileLed != null)
                this.ledHandler = new LedAssignerOutputHandler(tileLed, LedAssignerOutputHandler.Flags.None);

            // Copies the LED displayers into a new list, so the bitmap displayer added below never
            // touches the caller's sequence.
            this.displayers = ledDisplays != null ? ledDisplays.ToList() : null;

            if (bitmapDisplays != null)
            {
                this.displayers = this.displayers ?? new List<IDisplayer>();
                // All bitmap displays share one legend displayer, which is also given this
                // control.
                this.displayers.Add(new TileBitmapValueLegendDisplayer(bitmapDisplays, this));
            }

            // An empty list becomes null, for example when ledDisplays is empty and bitmapDisplays
            // is null, so Display and Prepare only need to test for null.
            if (this.displayers?.Count == 0)
                this.displayers = null;
        }
        
        public override void Display(ValueEventArgs e)
        {
            if (this.displayers != null)
            {
                foreach (var displayer in this.displayers)
                {
                    displayer.RequestDisplayValue(e);
                }
            }
        }

        public void HandleTileDisconnect()
        {
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // The LED is prepared as valid input shown as a real value with the incoming base
            // colour; its output is marked invalid only when the incoming input is invalid.
            PrepareEventArgs prepareDisplayEventArgs = new PrepareEventArgs
            {
                InputValid = InputValidity.InputValid,
                OutputValid = e.InputValid == InputValidity.InputInvalid ? OutputValidity.OutputInvalid : OutputValidity.OutputValid,
                DisplayAs = DisplayAs.DisplayAsReal,
                BaseColour = e.BaseColour
            };

            this.PrepareLed(prepareDisplayEventArgs);
            this.DisplayOnLed(s_ledOn);

            // Keeps its own clone rather than the caller's object, and replaces it only when the
            // new arguments differ from the stored ones.
            if (!e.Equals(this.lastPrepareArgs))
            {
                this.lastPrepareArgs = (PrepareEventArgs)e.Clone();
            }

            // Only real-valued preparation builds a law, from the preparation, maxInputValue,
            // MinInputValue and a 0.25 argument; any other kind clears the law, so later events
            // send 0.
            var realPrepare = e as RealPrepareEventArgs;
            if (realPrepare != null)
            {
                this.law = PRIRORA.TalbeVik.Laws.LawBuilder.MakeMeALaw(
                    realPrepare, this.maxInputValue, MinInputValue, 0.25);
            }
            else
            {
                this.law = null;
            }

            if (this.displayers != null)
            {
                foreach (var displayer in displayers)
                {
                    displayer.RequestPrepare(e);
                }
            }
        }

        protected void PrepareLed(PrepareEventArgs e)
        {
            if (this.ledHandler != null)
                this.ledHandler.HandlePrepare(e);
        }
        
        protected void DisplayOnLed(ValueEventArgs e)
        {
            if (this.ledHandler != null)
                this.ledHandler.HandleDisplay(e);
        }

        /// <summary>
        /// A missing Prepare is logged but does not stop the event; without a law the value sent is
        /// 0.
        /// </summary>
        public override void HandleEvent(int encoderAbsPos)
        {
            if (this.lastPrepareArgs == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, "HandleEvent: Prepare never called for {0}", this.Id);
            }

            // Accepts 0 to maxInputValue inclusive; with a maximum of 1023, 1023 is sent, while
            // 1024 or -1 is logged and dropped and encoderPosition stays unchanged.
            if (encoderAbsPos <= this.maxInputValue && encoderAbsPos >= 0)
            {
                this.encoderPosition = encoderAbsPos;
                this.Send(new RealValueEventArgs(EncoderPosToFunctionValue(encoderPosition)));
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, "HandleEvent: input {0} out of range for {1}", encoderAbsPos, this.Id);
            }
        }

        /// <summary>
        /// Falls back to 0 and logs an error when no law exists, so a value is still sent.
        /// </summary>
        private double EncoderPosToFunctionValue(double encoderAbsPos)
        {
            double functionValue;
            if (this.law != null)
            {
                functionValue = this.law.ControlToFunction(encoderAbsPos);
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, "EncoderPosToFunctionValue called but law is null");
                functionValue = 0;
            }

            return functionValue;
        }
    }
}
