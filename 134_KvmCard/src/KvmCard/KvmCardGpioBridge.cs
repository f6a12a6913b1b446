/*
 * Bridges the KVM card's general-purpose pins and the assigner network. Raw 16-bit GPI words from
 * the card are expanded into GpioCollections, cached and sent through KvmCardInputsControl. GPO
 * collections arriving on the outputs listener are cached and packed back into two 16-bit words
 * for the card. AssignControls connects both directions to the server-side driver functions. The
 * cached states let inputs be replayed on Prepare and outputs be resent to the card.
 */
using PRIRORA.AssignerLib;
using PRIRORA.KvmCard;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace KvmCard
{
    internal class KvmCardGpioBridge
    {
        public const int InputCount     = 12;
        public const int OutputCount      = 12;
        private readonly PRIRORA.KvmCard.KvmCard card;
        private readonly SeverityTraceSource trace;
        private readonly KvmCardInputsControl inputsControl;
        private readonly EventAssignerControl outputsListener;
        /// <summary>
        /// Guards AssignControls so each control is assigned to its server function only once.
        /// </summary>
        private          bool assigned     = false;
        /// <summary>
        /// Holds the last GPO collection from the server for ResendOutputStates and
        /// PrintOutputStates; it stays null until the first one arrives.
        /// </summary>
        private          GpioCollection lastReceivedOutputStates = null;
        private          GpioCollection lastSentInputStates    = null;

        internal GpioCollection LastSentInputStates
        {
            private set => lastSentInputStates = value;

            get => lastSentInputStates;
        }

        public KvmCardGpioBridge(  PRIRORA.KvmCard.KvmCard kvmCard,  SeverityTraceSource traceSource)
        {
            card = kvmCard;
            trace       = traceSource;
            inputsControl       = new KvmCardInputsControl(this);
            outputsListener = new EventAssignerControl("KvmCardOutputsListener", AssignerRegularity.PerKvmCard, 0, 0);
            outputsListener.DisplayChanged += new EventHandler<ValueEventArgs>(OnOutputsDisplayChanged);
        }

        internal bool IsAssigned() => assigned;

        /// <summary>
        /// Both assignments target functions by name on the audio server. The inputs control binds
        /// to the KvmCardInputsDriver name, the same name the function in KvmCardInputDriver
        /// registers under.
        /// </summary>
        internal void AssignControls()
        {
            if (!assigned)
            {
                trace.TraceInformation("Assigning inputs and outputs Controls to server.");
                Assigner.TheAssigner.AssignByName(this.inputsControl.Id, AssignerControlLocation.Here, "KvmCardInputsDriver", AssignerRegularity.PerKvmCard, 0, 0, AssignerFunctionLocation.AudioServer);
                Assigner.TheAssigner.AssignByName(this.outputsListener.Id, AssignerControlLocation.Here, "KvmCardOutputsDriver", AssignerRegularity.PerKvmCard, 0, 0, AssignerFunctionLocation.AudioServer);
                assigned = true;
            }
        }

        /// <summary>
        /// Word 0 carries GPIs 1 to 16 and word 1 carries GPIs 17 to 32, least significant bit
        /// first; any other offset throws. For example, offset 0 with states 0x0005 sets GPIs 1 and
        /// 3 and clears the other 14. The return value is always 16.
        /// </summary>
        public int ProcessGpiData(  ushort gpiOffset,   ushort states)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Got GPI data {0} 0x{1:x4}", (object) gpiOffset, (object) states);
            int next;
            int end;
            if (gpiOffset == (ushort) 0)
            {
                next = 1;
                end = 16;
            }
            else
            {
                if(gpiOffset != (ushort) 1)
                    throw new ArgumentOutOfRangeException("gpiOffset", string.Format("gpiOffset {0} is out of range",  gpiOffset));

                next = 17;
                end = 32;
            }

            List<Gpio> gpios = new List<Gpio>();
            for (int index = next; index <= end; ++index)
            {
                Gpio.State state = ((int) states & 1) == 0 ? Gpio.State.NotSet : Gpio.State.Set;
                gpios.Add(new Gpio(index, state));
                states >>= 1;
            }

            GpioCollection inputStates = new GpioCollection(gpios);
            inputsControl.SendInputStates(inputStates);
            // Cached after sending so that KvmCardInputsControl.Prepare can replay the latest
            // states.
            LastSentInputStates = inputStates;
            return 16;
        }

        /// <summary>
        /// Event args of any other type are ignored and leave the cache unchanged.
        /// </summary>
        private void OnOutputsDisplayChanged(object sender, ValueEventArgs e)
        {
            var gpioCollectionValueEventArgs = e as GpioCollectionValueEventArgs;
            if (gpioCollectionValueEventArgs != null)
            {
                trace.TraceInformation("Received GPO states from server Function.");
                lastReceivedOutputStates = gpioCollectionValueEventArgs.GpioCollection;
                ApplyOutputStates(gpioCollectionValueEventArgs.GpioCollection);
            }
        }

        /// <summary>
        /// Replays the cached server states to the card; it does nothing before the first GPO
        /// update has arrived.
        /// </summary>
        internal void ResendOutputStates()
        {
            if (lastReceivedOutputStates != null)
                ApplyOutputStates(lastReceivedOutputStates);
        }

        /// <summary>
        /// The loops walk down from the highest GPO and shift left, which puts the lowest GPO in
        /// bit 0, the same layout ProcessGpiData reads. For example, GPOs 1 and 3 set give 0x0005
        /// for pin word 0, and GPO 17 alone gives 0x0001 for pin word 1. Both words are always
        /// sent, and any GPO not reported as Set goes out as 0.
        /// </summary>
        internal void ApplyOutputStates(GpioCollection outputStates)
        {
            ushort defaultState = 0;
            for (var gpioNumber = 16; gpioNumber >= 1; --gpioNumber)
            {
                defaultState <<= 1;
                if (outputStates.GetGpioState(gpioNumber) == Gpio.State.Set)
                    defaultState |= 1;
            }

            trace.TraceEvent(TraceEventType.Information, 0, "Updating KVM GPO states {0} 0x{1:x4}", (object) 0, (object) defaultState);
            card.SendKvmCardCommandGpPin(0, defaultState);
            defaultState = 0;
            for (var gpioNumber = 32; gpioNumber >= 17; --gpioNumber)
            {
                defaultState <<= 1;
                if (outputStates.GetGpioState(gpioNumber) == Gpio.State.Set)
                    defaultState |= 1;
            }

            trace.TraceEvent(TraceEventType.Information, 0, "Updating KVM GPO states {0} 0x{1:x4}", (object) 1, (object) defaultState);
            card.SendKvmCardCommandGpPin(1, defaultState);
        }

        internal void PrintInputStates(string prefix)
        {
            if (LastSentInputStates != null)
                Console.WriteLine("{0}GPI States {1}", prefix, LastSentInputStates);
            else
                Console.WriteLine("{0}GPI States unknown (no data received from KVM card)", prefix);
        }

        internal void PrintOutputStates(string prefix)
        {
            if (lastReceivedOutputStates != null)
                Console.WriteLine("{0}GPO States {1}", prefix, lastReceivedOutputStates);
            else
                Console.WriteLine("{0}GPO States unknown (no data received from server)", prefix);
        }
    }

    
}
