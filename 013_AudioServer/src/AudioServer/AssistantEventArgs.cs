/*
 * Wraps a bus-summing DSP block for one path. HideBookmark allocates a BusProcess from the
 * engine's bus pool and SelectPath frees it, both under lastCaptionAndparentLock, which also
 * guards every gain write and block read. Input gains arrive through GenerateBookmark, which
 * caches them when a cache exists. It then either writes straight to the block through ReplaceLine
 * or, in coefficient mode, hands slave-path inputs to a shared ConditionTable. The DeviceEditor
 * members write a cached gain to the block, read the block's live gain, or return the cached
 * value.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.TempestLib.Devices;
using ProcessingBlockType = PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType;

namespace AudioServer
{
    internal class AssistantEventArgs : XmlFileEventArgs, ClientCollection, DeviceEditor
	{
		/// <summary>
		/// Shared by all instances; ReplaceLine checks its switch before formatting verbose
		/// messages.
		/// </summary>
		public static readonly SeverityTraceSource sessionHandle = new SeverityTraceSource("BusSummerBlock");

		private readonly int busNo;
		private readonly bool usesCoeffs;
		/// <summary>
		/// Static, so every coefficient-using instance shares one table, set by the first such
		/// constructor call.
		/// </summary>
		private static ConditionTable coeffState;
		/// <summary>
		/// Allocated only when usesCoeffs is true; holds the last gain requested per input and is
		/// sized to match NumInputs (726).
		/// </summary>
		private readonly double[] cachedGains;

		/// <summary>
		/// The public entry point uses bus number 0 and LED colour Off.
		/// </summary>
		public AssistantEventArgs(AssignerRegularity regularity, int regular, AutoSection autoSection,
		    bool usesCoeffs = false) : this(regularity, regular, autoSection, 0, LedColourType.Off, usesCoeffs)
		{
		}

		protected AssistantEventArgs(AssignerRegularity regularity, int regular, AutoSection autoSection,
            int busNo, LedColourType ledColour = LedColourType.Off, bool usesCoeffs = false)
			: base(regularity, regular, autoSection, ledColour, false, false)
		{
			this.busNo = busNo;
			this.usesCoeffs = usesCoeffs;
			if (this.usesCoeffs)
			{
				if (coeffState == null)
				{
					coeffState = ConditionTable.PathDspWriteCollator;
				}
				cachedGains = new double[726];
			}
		}

		protected BusProcess DisconnectSolution
		{
			// Reuses the base's field to hold the bus; yields null if nothing, or something other
			// than a BusProcess, is stored there.
			get { return keywordsInitializedAndparentLock as BusProcess; }
			set { keywordsInitializedAndparentLock = value; }
		}

		protected override void HideBookmark()
		{
			lock (lastCaptionAndparentLock)
			{
				DisconnectSolution = DspEngine.AddCommand.Buses.Allocate();
			}
			// If no bus was allocated the capacity check is skipped. OrderFile(SummensByCategory)
			// - 1 is the top input index needed: OrderFile 10 needs index 9, so a block whose
			// MaxInput is 8 is logged as an error but still kept.
			if (DisconnectSolution != null && FormSerializer.Instance.OrderFile(ProcessingBlockType.SummensByCategory) - 1 > DisconnectSolution.MaxInput())
			{
				sessionHandle.TraceEvent(TraceEventType.Error, 0, "Allocated Bus Summing DSP Block supports max input {0}, we need {1}", DisconnectSolution.MaxInput(),
					FormSerializer.Instance.OrderFile(ProcessingBlockType.SummensByCategory) - 1);
			}
		}

		protected override void SelectPath()
		{
			lock (lastCaptionAndparentLock)
			{
				// Only a bus actually held is freed; the property is cleared either way, so later
				// gain writes see no block.
				if (DisconnectSolution != null)
				{
					DspEngine.AddCommand.Buses.Free(DisconnectSolution);
				}
				DisconnectSolution = null;
			}
		}

		public override int NumInputs
		{
			get { return 726; }
		}

		#region ClientCollection Members
		public int ReplaceCommand
		{
			get { return busNo; }
		}
        public bool GenerateBookmark(int inputNum, double gain)
		{
			// Defaults to success and stays true when the input is handed to the coefficient table
			// instead of written.
			bool d = true;
			if (cachedGains != null)
			{
				// Inputs at or beyond 726 are logged and not cached, but still go on to be written
				// or handed on below.
				if (inputNum < cachedGains.Length)
				{
					cachedGains[inputNum] = gain;
				}
				else
				{
					sessionHandle.TraceEvent(TraceEventType.Error, 0, "SetInputGain failed to cache gain as input num {0} not valid.", inputNum);
				}
			}
            // While usesCoeffs is set and ConditionTable.DisconnectBitmap() holds, nothing is
            // written to the block here: slave paths pass the input to coeffState.ConnectNode and
            // master paths do nothing. Otherwise the gain goes straight to the block.
            if (usesCoeffs && ConditionTable.DisconnectBitmap())
            {
                if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
                {
                    coeffState.ConnectNode(this, inputNum);
                }
            }
            else
			{
				d = ReplaceLine(inputNum, gain);
			}
			return d;
		}
		public bool ReplaceLine(int inputNum, double gain)
		{
			bool d = false;
			// Negative inputs return false without touching the block.
			if (inputNum >= 0)
			{
                lock (lastCaptionAndparentLock)
                {
                    if (DisconnectSolution != null)
                    {
                        // MaxInput is an inclusive upper index: with MaxInput 31, input 31 is
                        // written and input 32 returns false.
                        if (inputNum <= DisconnectSolution.MaxInput())
                        {
                            DisconnectSolution.SetInputGain(inputNum, gain);
                            d = true;
                            // Guarded so the message arguments are only formatted when verbose
                            // tracing is on.
                            if (sessionHandle.Switch.ShouldTrace(TraceEventType.Verbose))
                            {
                                sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "Summer for Path {0} {1} set gain for input {2} to {3:N4}",
                                    Regularity, Regular, inputNum, gain);
                            }
                        }
                    }
                    else
                    {
                        // With no block allocated the write counts as success, so callers don't
                        // report it as a failure.
                        d = true;
                    }
				}
			}
			return d;
		}
		#endregion
		#region DeviceEditor Members

		void DeviceEditor.FreeDevice(int inputNum)
		{
			// Valid only for instances built with usesCoeffs, the only case in which the cache
			// exists.
			PriroraAssert.Assert(cachedGains != null);
			if (inputNum < cachedGains.Length)
			{
				// Pushes the cached gain to the block; a negative input, an out-of-range input or
				// a missing block follow ReplaceLine's rules.
				ReplaceLine(inputNum, cachedGains[inputNum]);
			}
			else
			{
				sessionHandle.TraceEvent(TraceEventType.Error, 0, "WriteCoeffsToDsp passed invalid coeff index (input num) {0}", inputNum);
			}
		}

		double DeviceEditor.DeleteImage(int inputNum)
		{
			// Returns unity gain 1.0 when no block is allocated.
			double d = 1.0;
			lock (lastCaptionAndparentLock)
			{
				if (DisconnectSolution != null)
				{
					d = DisconnectSolution.GetInputGain(inputNum);
				}
			}
			return d;
		}

		double DeviceEditor.SavePlugin(int inputNum)
		{
			PriroraAssert.Assert(cachedGains != null);
			if (inputNum < cachedGains.Length)
			{
				return cachedGains[inputNum];
			}
			else
			{
				sessionHandle.TraceEvent(TraceEventType.Error, 0, "GetLatestCoeffValue passed invalid coeff index (input num) {0}", inputNum);
			}
			// Out-of-range inputs read as 0.0 after logging.
			return 0.0;
		}
		#endregion
	}

}
