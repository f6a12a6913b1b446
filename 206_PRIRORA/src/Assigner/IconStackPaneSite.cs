/*
 * An assignable control that forwards its display, message and prepare traffic to the assigner's
 * shared service. Each call is tagged with the subscriber's AttachAssistant and this control's
 * function handle. Forwarding happens only while SearchQueue is true. Display and Prepare pass
 * their arguments by reference and keep whatever the service leaves in them, which Show prints and
 * AllocateXmlFile checks. The control handle is exposed through NavigateReference and sent with
 * Prepare.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
    internal class IconStackPaneSite : AssignableControl
    {
        /// <summary>
        /// Handle that goes with every forwarded call to say which function the traffic belongs to.
        /// </summary>
        private readonly int functionHandle;
        private readonly int controlHandle;
        private readonly ImageDictionaryPaneSite subscriber;
        /// <summary>
        /// Stays null until a Display call is forwarded; it then holds the arguments as the service
        /// left them.
        /// </summary>
        private ValueEventArgs lastDisplay = null;
        /// <summary>
        /// Stays null until a Prepare call is forwarded, and is filled in the same way as
        /// lastDisplay.
        /// </summary>
        private PrepareEventArgs lastPrepare = null;

        
        public IconStackPaneSite(string name, AssignerRegularity regularity, int regular, int index, int controlHandle, int functionHandle, ImageDictionaryPaneSite subscriber)
            : base(name, regularity, regular, index)
        {
            this.functionHandle = functionHandle;
            this.subscriber = subscriber;
            this.controlHandle = controlHandle;
        }

        
        public int NavigateReference { get { return this.controlHandle; } }


        /// <summary>
        /// When SearchQueue is false the call is dropped and lastDisplay keeps its previous value.
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            if (this.SearchQueue)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.RemoveDrive(this.subscriber.AttachAssistant, this.functionHandle, ref e);
                this.lastDisplay = e;                
            }
        }
        /// <summary>
        /// Returns true until both a display and a prepare have been forwarded at least once, and
        /// false from then on.
        /// </summary>
        public bool AllocateXmlFile()
        {
            return (this.lastDisplay == null || this.lastPrepare == null);
        }

        public override void DisplayMessage(MsgEventArgs m)
        {
            if (this.SearchQueue)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.HideConfig(this.subscriber.AttachAssistant, this.functionHandle, m);
            }
        }

        /// <summary>
        /// Same gating as DisplayMessage, but routed to the service's ListMemory instead of
        /// HideConfig.
        /// </summary>
        public override void AllDisplayMessage(MsgEventArgs m)
        {
            if (this.SearchQueue)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.ListMemory(this.subscriber.AttachAssistant, this.functionHandle, m);
            }
        }

        /// <summary>
        /// Unlike the display calls, this one also passes the control handle to the service.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            if (this.SearchQueue)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.SortSolution(this.subscriber.AttachAssistant, this.functionHandle, this.controlHandle, ref e);
                this.lastPrepare = e;
            }
        }

        /// <summary>
        /// Adds the two handles, the last prepare and display data, or a NULL note for either, and
        /// the subscriber to the base output.
        /// </summary>
        public override void Show(string preamble)
        {
            base.Show(preamble);

            Console.WriteLine("{0}Function handle: {1}", preamble, this.functionHandle);
            Console.WriteLine("{0}Control handle: {1}", preamble, this.controlHandle);

            if (this.lastPrepare == null)
            {
                Console.WriteLine("{0}Last returned prepare is NULL.", preamble);
            }
            else
            {
                Console.WriteLine("{0}Last returned prepare data:", preamble);
                Console.WriteLine("{0}  {1}", preamble, this.lastPrepare);
            }

            if (this.lastDisplay == null)
            {
                Console.WriteLine("{0}Last returned display is NULL.", preamble);
            }
            else
            {
                Console.WriteLine("{0}Last returned display data:", preamble);
                Console.WriteLine("{0}  {1}", preamble, this.lastDisplay);
            }

            Console.WriteLine("{0}Subscriber: {1}", preamble, this.subscriber);
        }

        public override string ToString()
        {
            // Reads through subscriber.AttachAssistant, so the subscriber given to the constructor
            // is needed whenever the control is turned into text.
            return base.ToString() + " Instance: " + this.subscriber.AttachAssistant.ChangeMethod + " FunHan: " + this.functionHandle + " ConHan: " + this.controlHandle;
        }
    }
}
