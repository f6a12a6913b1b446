/*
 * Insert block with two inputs and two outputs that owns a MemoryTree insert process. It creates
 * the process in DisposeMenu and releases its meters in SaveFunction, both under a lock on
 * cancelList. It registers an insert-in control, a rack-slot control and, when the hardware has
 * insert meters, send and return meter functions. The MemoryTree calls SaveActivity from its
 * queued notification tasks, and SaveActivity forwards the changed output number to
 * ExtractBuilder.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class WindowEditor : BitmapSettings, TemplateOptions, MemoryQueue
    {
        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("InsertBlock");

        /// <summary>
        /// Backed by messageList, so a read yields null if that field holds anything else or if
        /// ConnectQueue returned null.
        /// </summary>
        private MemoryTree InsertProcess
        {
            get { return messageList as MemoryTree; }
            set { messageList = value; }
        }

        public override int NumInputs
        {
            get { return 2; }
        }

        public override int NumOutputs
        {
            get { return 2; }
        }

        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                // May store null when meter allocation fails, so every use of InsertProcess has to
                // allow for null.
                InsertProcess = MemoryTree.ConnectQueue(this);
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (InsertProcess != null)
                {
                    // Frees the sample meters before the reference is dropped, so they go back to
                    // the shared pool.
                    InsertProcess.FindDeployment();
                }
                InsertProcess = null;
            }
        }

        private readonly GroupAwareMeterAssignerFunction sendMeter;
        private readonly GroupAwareMeterAssignerFunction returnMeter;

        private readonly VectorStream rackSlot;

        public WindowEditor(AssignerRegularity regularity, int index, AutoSection section, string suffix, LedColourType colour = LedColourType.Blue)
            : base(regularity, index, section, colour)
        {
            SelectDrive("InsertIn" + suffix, false, PathLoader.OptionsHelper.reasonCount, null);

            // Without insert meters, sendMeter and returnMeter stay null, which is why RemoveIcon
            // checks both.
            if (Options.Options.HasPathInsertMeters)
            {
                AddGroupAwareFunction();

                // Add InsertSendMeter
                var sendMeterFunction = sendMeter = new SolutionList("InsertSendMeter" + suffix, regularity, index, 0, this,
                    null, 0, DisplayAs.DisplayAsMeter);
                StoreAssignerFunction(sendMeterFunction);

                // Add InsertReturnMeter
                var returnMeterFunction = returnMeter = new SolutionList("InsertReturnMeter" + suffix, regularity, index, 0, this,
                    null, 1, DisplayAs.DisplayAsMeter);
                StoreAssignerFunction(returnMeterFunction);
            }

            // Add InsertRackSlot editor control
            var rackSlotFunction = rackSlot = new VectorStream("InsertRackSlot" + suffix, regularity, index, 0);
            StoreAssignerFunction(rackSlotFunction);
        }


        void MemoryQueue.RemoveIcon()
        {
            if (sendMeter != null)
            {
                sendMeter.UpdateMeterSourceInfo();
            }
            if (returnMeter != null)
            {
                returnMeter.UpdateMeterSourceInfo();
            }
        }
        
        /// <summary>
        /// Called from MemoryTree's queued tasks rather than on the thread that changed the route
        /// or insert state.
        /// </summary>
        public void SaveActivity(int output)
        {
            ExtractBuilder(output);
        }

        public void InsertTextFile(int output, IDspDest dest)
        {
            // Only output 1, which always carries the send route, writes the rack slot into dest.
            if (output == 1)
            {
                rackSlot.BuildXmlFile(dest);
            }
        }
    }
}
