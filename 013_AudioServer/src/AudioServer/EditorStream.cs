/*
 * Drives one bus summing DSP block that is taken from the engine's bus pool in DisposeMenu and
 * returned in SaveFunction, with every access guarded by a lock on cancelList. ViewEditor is the
 * entry point for input gains. When collation is enabled, it caches the gain and may hand the
 * input to a shared static collator instead of writing it. Otherwise it writes straight through
 * PrintDisk. The DriveInfo members let the DSP be written from that cache and let the live or
 * cached gains be read back.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Path = PRIRORA.AudioServer.PathLib.Path;

namespace AudioServer
{
    internal class EditorStream : BitmapSettings, ControlInvoker, DriveInfo
    {
        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("BusSummerBlock");
        private readonly int busIndex;
        private readonly bool collateWrites;
        /// <summary>
        /// Static, so all collating instances share one collator. It is fetched by the first
        /// instance built with useCollator true and is never replaced afterwards.
        /// </summary>
        private static EmulatorStream writeCollator;

        /// <summary>
        /// This array is only allocated when useCollator is true. It stays null otherwise, so the
        /// DriveInfo members that assert on it need a collating instance.
        /// </summary>
        private readonly double[] cachedGains;

        /// <summary>
        /// The public constructor always uses bus index 0 and no LED colour.
        /// </summary>
        public EditorStream(AssignerRegularity regularity, int regular, AutoSection autoSection, bool useCollator = false)
            : this(regularity, regular, autoSection, 0, LedColourType.NotSet, useCollator)
        {

        }

        protected EditorStream(AssignerRegularity regularity, int regular, AutoSection autoSection, int index, LedColourType colourType = LedColourType.NotSet, bool useCollator = false)
            : base(regularity, regular, autoSection, colourType)
        {
            busIndex = index;
            collateWrites = useCollator;

            if(collateWrites)
            {
                if(writeCollator == null)
                {
                    writeCollator = EmulatorStream.PathDspWriteCollator;
                }

                // The 726 entries match NumInputs, so any input index that NumInputs allows has a
                // cache slot.
                cachedGains = new double[726];
            }
        }

        /// <summary>
        /// The block lives in the base messageList field. The as cast yields null if that field
        /// holds anything other than a BusProcess.
        /// </summary>
        protected BusProcess GenerateAddin
        {
            get { return messageList as BusProcess; }
            set { messageList = value; }
        }

        /// <summary>
        /// The required input count is one less than the number of BusSummerBlock numbers handed
        /// out by PathInfo. For example, 10 numbers handed out means 9 inputs are needed, so a
        /// block with MaxInput 8 triggers the error. The block is still kept after the error is
        /// logged.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock(cancelList)
            {
                GenerateAddin = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Buses.Allocate();
            }

            if(GenerateAddin != null && (Singleton<PathInfo>.Instance.ShowSelection(Path.ProcessingBlockType.BusSummerBlock) - 1) > GenerateAddin.MaxInput())
            {
                nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Allocated Bus Summing DSP Block supports max input {0}, we need {1}", GenerateAddin.MaxInput(), (Singleton<PathInfo>.Instance.ShowSelection(Path.ProcessingBlockType.BusSummerBlock) - 1));
            }
        }

        protected override void SaveFunction()
        {
            // Clearing the reference inside the same lock means a concurrent PrintDisk sees either
            // the live block or null, never a freed one.
            lock(cancelList)
            {
                if(GenerateAddin != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Buses.Free(GenerateAddin);
                }

                GenerateAddin = null;
            }
        }

        public override int NumInputs
        {
            get { return 726; }
        }

        public int AttachFile
        {
            get { return busIndex; }
        }

        /// <summary>
        /// An out-of-range input only logs a caching failure; it then goes on to queue or write.
        /// The method returns true whenever the write is deferred, and also when a non-slave
        /// instance does nothing in collating mode.
        /// </summary>
        public bool ViewEditor(int input, double gain)
        {
            bool result = true;

            if(cachedGains != null)
            {
                if(input >= 0 && input < cachedGains.Length)
                {
                    cachedGains[input] = gain;
                }
                else
                {
                    EditorStream.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetInputGain failed to cache gain as input num {0} not valid.", input);
                }
            }

            // SortVector is checked on every call, so an instance built with collation can still
            // fall back to a direct write when SortVector returns false.
            if(collateWrites && EmulatorStream.SortVector())
            {
                if(Regularity.IsSlaveRegularity())
                {
                    writeCollator.QuoteActivity(this, input);
                }
            }
            else
            {
                result = PrintDisk(input, gain);
            }

            return result;
        }

        /// <summary>
        /// Returns false for a negative input or one above MaxInput. For example, with MaxInput 31,
        /// input 32 is rejected. Returns true when no block is allocated, because there is nothing
        /// to write yet.
        /// </summary>
        public bool PrintDisk(int input, double gain)
        {
            bool result = false;

            if(input >= 0)
            {
                lock(cancelList)
                {
                    if(GenerateAddin != null)
                    {
                        if(input <= GenerateAddin.MaxInput())
                        {
                            GenerateAddin.SetInputGain(input, gain);
                            result = true;

                            if(EditorStream.nameToken.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                            {
                                EditorStream.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Summer for Path {0} {1} set gain for input {2} to {3:N4}", Regularity, Regular, input, gain);
                            }
                        }
                    }
                    else
                    { 
                        result = true;
                    }
                }
            }

            return result;
        }

        #region DriveInfo Memebrs

        /// <summary>
        /// Pushes the gain cached by ViewEditor for this input through PrintDisk. An out-of-range
        /// index is logged and nothing is written.
        /// </summary>
        void DriveInfo.ProcessGroup(int input)
        {
            PriroraAssert.Assert(cachedGains != null);

            if(input >= 0 && input < cachedGains.Length)
            {
                PrintDisk(input, cachedGains[input]);
            }
            else
            {
                EditorStream.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WriteCoeffsToDsp passed invalid coeff index (input num) {0}", input);
            }
        }

        /// <summary>
        /// Reads the live gain from the DSP block without a range check. Returns 1 when no block is
        /// allocated.
        /// </summary>
        double DriveInfo.HideComponent(int input)
        {
            double result = 1;

            lock(cancelList)
            {
                if(GenerateAddin != null)
                {
                    result = GenerateAddin.GetInputGain(input);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the last gain cached by ViewEditor. An index outside the cache is logged and
        /// gives 0.
        /// </summary>
        double DriveInfo.RebuildWindow(int input)
        {
            PriroraAssert.Assert(cachedGains != null);

            if(input >= 0 && input < cachedGains.Length)
            {
                return cachedGains[input];
            }
            else
            {
                EditorStream.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetLatestCoeffValue passed invalid coeff index (input num) {0}", input);
            }

            return 0;
        }

        #endregion
    }
}
