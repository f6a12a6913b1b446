/*
 * Runs a signal-detector processing block: it allocates a signal-detector DSP process, owns a
 * meter, a threshold, a bypass switch and a read-only signal-present LED, and relays
 * signal-present changes from the audio engine. A static registry guarded by one lock maps each
 * ISignalDetectorAssociate to the block key (regularity and regular) it follows, and maps each key
 * to its list of associates; SearchPane and DisposeControl keep both maps in step. When the engine
 * reports a change for this block's own process, the LED is updated and mirrored onto master
 * blocks, and unless bypassed the change goes to every associate registered under this block's
 * key.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AudioServer
{
	internal class StoreService :
		BitmapSettings,
		MemoryQueue
	{
		private static readonly
			PRIRORA.Severity.SeverityTraceSource
				traceSource =
				new PRIRORA.Severity.SeverityTraceSource("SignalDetectorBlock");

		/// <summary>
		/// Associate lists per key. Removing the last associate leaves an empty list under the key
		/// instead of deleting the key, and TraceAssociations reports that case as having no
		/// associates.
		/// </summary>
		private static readonly
			Dictionary
			<BlockKey,
				List<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate>>
				associatesByBlock
			= new
				Dictionary
				<BlockKey, List<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate>>();

		/// <summary>
		/// Reverse map giving the one key each associate currently follows; SearchPane uses it to
		/// keep an associate from appearing under two keys at once.
		/// </summary>
		private static readonly
			Dictionary
			<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate, BlockKey>
			blockByAssociate
			= new
				Dictionary
				<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate, BlockKey>();

		/// <summary>
		/// Guards both maps. Monitor locks are re-entrant, so SearchPane can call DisposeControl
		/// and TraceAssociations while it already holds this lock.
		/// </summary>
		private static readonly object associationLock = new object();

		/// <summary>
		/// Built from this block's own Regularity and Regular, and used to look up the associates
		/// that receive its signal-present changes.
		/// </summary>
		private readonly BlockKey ownKey;

		/// <summary>
		/// Logs each associate under the key, or logs one no-associates line when the key is
		/// missing or its list is empty.
		/// </summary>
		private static void TraceAssociations(BlockKey key)
		{
			lock (associationLock)
			{
				List<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate> associates;
				if (associatesByBlock.TryGetValue(key, out associates) && (associates?.Count > 0))
				{
					foreach (PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate associate in associates)
					{
						traceSource.TraceEvent(TraceEventType.Verbose, 0,
"SignalDetectorProcessingBlock {0} {1} now associated with {2} {3} {4}", key.Regularity, key.Regular, associate.Name, associate.Regularity, associate.Regular);
					}
				}
				else
				{
					traceSource.TraceEvent(TraceEventType.Verbose, 0, "SignalDetectorProcessingBlock {0} {1} now has no Associates",
key.Regularity, key.Regular);
				}
			}
		}

		/// <summary>
		/// Points an associate at the block given by regularity and regular. If the associate
		/// already follows that block, the call returns unchanged, so repeated calls add no
		/// duplicates. Example: an associate on key (A, 1) moved to (A, 2) is removed from the (A,
		/// 1) list, the reverse map is set to (A, 2), and the associate is appended to the (A, 2)
		/// list, which is created if absent.
		/// </summary>
		public static void SearchPane(PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate associate,
		                              PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular)
		{
			lock (associationLock)
			{
				var key = new BlockKey(regularity, regular);

				BlockKey currentKey;
				if (blockByAssociate.TryGetValue(associate, out currentKey))
				{
					if (key.Equals(currentKey))
					{
						return;
					}

					DisposeControl(associate);
				}

				blockByAssociate[associate] = key;
				List<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate> associates;
				if (associatesByBlock.TryGetValue(key, out associates) && (associates != null))
				{
					associates.Add(associate);
				}
				else
				{
					associatesByBlock[key] =
						new List<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate>
						{
							associate
						};
				}

				traceSource.TraceEvent(TraceEventType.Verbose, 0, 
"Made new association between {0} {1} {2} and SignalDetectorProcessingBlock {3} {4}", associate.Name, associate.Regularity, associate.Regular,
key.Regularity, key.Regular);

				TraceAssociations(key);
			}
		}

		/// <summary>
		/// Removes the associate from both maps; an associate that was never registered is ignored
		/// and nothing is logged.
		/// </summary>
		public static void DisposeControl(PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate associate)
		{
			lock (associationLock)
			{
				BlockKey key;
				if (blockByAssociate.TryGetValue(associate, out key))
				{
					List<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate> associates;
					if (associatesByBlock.TryGetValue(key, out associates) && (associates != null))
					{
						associates.Remove(associate);
					}

					blockByAssociate.Remove(associate);

					traceSource.TraceEvent(
TraceEventType.Verbose,
0, "Cleared association between {0} {1} {2} and SignalDetectorProcessingBlock {3} {4}", associate.Name, associate.Regularity, associate.Regular,
key.Regularity, key.Regular);

					TraceAssociations(key);
				}
			}
		}
		private readonly PRIRORA.AudioServer.Common.ProcessingBlockLib.GroupAwareMeterAssignerFunction meterFunction;
		
		private readonly SymbolLayout thresholdFunction;
		
		private readonly SolutionScope bypassFunction;
		
		private readonly PRIRORA.AssignerLib.ReadonlyLedAssignerFunction signalPresentLed;

		public StoreService(PRIRORA.NetworkTypes.AssignerRegularity regularity, 
		                            int regular, 
		                            PRIRORA.NetworkTypes.AutoSection autoSection) : base(regularity, 
		                                                                                                     regular, 
		                                                                                                     autoSection,
		                                                                                                     PRIRORA.NetworkTypes.LedColourType.Blue,
		                                                                                                     false,
		                                                                                                     false)
		{
			ownKey = new BlockKey(this);
			
AddGroupAwareFunction();
			StoreAssignerFunction(meterFunction = new SolutionList("SignalDetectorMeter", regularity, regular, 0, this, null, 0, PRIRORA.NetworkTypes.DisplayAs.DisplayAsMeter));
			
StoreFunction(thresholdFunction = new SymbolLayout("SignalDetectorThreshold", regularity, regular, 0, this));
StoreFunction(bypassFunction = new SolutionScope("SignalDetectorBypass", regularity, regular, 0, this));
StoreAssignerFunction(signalPresentLed = new PRIRORA.AssignerLib.ReadonlyLedAssignerFunction("SignalDetectorSignalIsPresentLed", regularity, regular, 0, PRIRORA.NetworkTypes.LedStatus.On));
			SelectDrive("SignalDetectorIn", true, PathLoader.OptionsHelper.reasonCount, PRIRORA.DisplayUtils.StandardLegends.FxInLegends);
			
			windowToken.GenericAssignerFunction.SetInputValidity(PRIRORA.NetworkTypes.InputValidity.InputValid, true);
			AddResetFunction("SignalDetectorReset");
						// Only a block with a slave regularity subscribes to the engine event
						// here; a master's LED changes when one of its slaves calls
						// ShowSignalPresent on it.
						if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(regularity))
			{
				PRIRORA.AudioEngineLib.AudioEngine.Instance.SignalDetectorRxMessageHandler.IsSignalPresentChanged +=
					OnSignalPresentChanged;
			}
		}

		public override int NumInputs
		{
			get
			{
				return 1;
			}
		}

		public override int NumOutputs
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Views the base messageList as a signal-detector process; it reads as null when nothing
		/// is allocated or when messageList holds another type.
		/// </summary>
		private PRIRORA.AudioEngineLib.SignalDetectorProcess DspProcess
		{
			get
			{
				return messageList as PRIRORA.AudioEngineLib.SignalDetectorProcess;
			}
			set
			{
				messageList = value;
			}
		}

		/// <summary>
		/// The grouping function's master blocks, keeping only those that are StoreService
		/// instances.
		/// </summary>
		private IEnumerable<StoreService> MasterBlocks
		{
			get
			{
				return GroupingAwareFunction.GetMasterBlocks().OfType<StoreService>();
			}
		}

		/// <summary>
		/// The engine raises this for every detector process, so processNum is compared with this
		/// block's own process number under the same lock that guards allocation and freeing. The
		/// associate list is copied under associationLock and the callbacks run after the lock is
		/// released, so an associate that registers or unregisters during its callback cannot
		/// change the list being walked.
		/// </summary>
		private void OnSignalPresentChanged(int processNum, bool isPresent)
		{
			bool isOwnProcess;
			bool isBypassed;
			
			lock (cancelList)
			{
				isOwnProcess = DspProcess != null &&
				    DspProcess.Num == processNum;
			}
			
			// Bypass only gates associate notification; the LED is still updated while the block
			// is bypassed.
			isBypassed = bypassFunction.CurrentBoolValue.BoolValue;
			
			if (isOwnProcess)
			{
				ShowSignalPresent(isPresent);
				
				if (!isBypassed)
				{
					List<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate> associates = null;

					lock (associationLock)
					{
						List<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate> registered;
						if (associatesByBlock.TryGetValue(ownKey, out registered))
						{
							associates = new List<PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate>(registered);
						}
					}

					if (associates != null)
					{
						foreach (PRIRORA.AudioServer.ProcessingBlockLib.ISignalDetectorAssociate associate in associates)
						{
							associate?.SignalIsPresentChanged(isPresent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Allocates this block's signal-detector DSP process under cancelList, the lock that every
		/// DspProcess reader in this class also takes.
		/// </summary>
		protected override void DisposeMenu()
		{
			lock (cancelList)
			{
				DspProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.SignalDetectors.Allocate();
			}
		}

		/// <summary>
		/// Frees the process and clears the reference, so later threshold writes and process-number
		/// checks see null and do nothing.
		/// </summary>
		protected override void SaveFunction()
		{
			lock (cancelList)
			{
				if (DspProcess != null)
				{
					PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.SignalDetectors.Free(DspProcess);
					DspProcess = null;
				}
			}
		}

		public void RemoveIcon()
		{
			meterFunction.UpdateMeterSourceInfo();
		}
		
		/// <summary>
		/// Sets this block's LED and, for a slave, repeats the call on each master so the master's
		/// LED shows the same state; a master that is itself a slave passes the state on in turn.
		/// </summary>
		private void ShowSignalPresent(bool isPresent)
		{
			signalPresentLed.SendToDisplays(isPresent ? PRIRORA.NetworkTypes.LedValueEventArgs.On : PRIRORA.NetworkTypes.LedValueEventArgs.Off);
			
			if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(Regularity))
			{
				foreach (StoreService master in MasterBlocks)
				{
					master.ShowSignalPresent(isPresent);
				}
			}
		}

		/// <summary>
		/// Converts the threshold knob's dB value to a linear gain and writes it to the DSP process
		/// as a float; nothing is written while no process is allocated.
		/// </summary>
		public void ViewAssistant()
		{
			lock (cancelList)
			{
				if (DspProcess != null)
				{
					double threshold = PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils.DBToGain(thresholdFunction
					                                                     .CurrentRealValue.RealValue);
DspProcess.SetThreshold((float)threshold);
traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateThreshold called for \"{0}{1}\". Set DSP value threshold ={2}",
Regularity, Regular, threshold);
				}
			}
		}

		/// <summary>
		/// Value key for both dictionaries: two keys are equal when their regularity and regular
		/// match, whichever instances they are.
		/// </summary>
		private class BlockKey
		{
			private readonly PRIRORA.NetworkTypes.AssignerRegularity regularity;
			
			private readonly int regular;
			
			public BlockKey(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular)
			{
				this.regularity = regularity;
				this.regular = regular;
			}

			public BlockKey(StoreService block)
			{
				regularity = block.Regularity;
				regular = block.Regular;
			}

			public PRIRORA.NetworkTypes.AssignerRegularity Regularity
			{
				get
				{
					return regularity;
				}
			}

			public int Regular
			{
				get
				{
					return regular;
				}
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(this, obj))
				{
					return true;
				}

				var other = obj as BlockKey;
				if (other == null)
				{
					return false;
				}

				return IsSameBlock(other);
			}

			private bool IsSameBlock(BlockKey other)
			{
				return Regularity == other.Regularity && Regular == other.Regular;
			}

			/// <summary>
			/// Example: a regularity that casts to 2 and a regular of 5 give 2 * 397 = 794, then
			/// 794 XOR 5 = 799. unchecked lets the multiply wrap instead of throwing.
			/// </summary>
			public override int GetHashCode()
			{
				unchecked
				{
					return ((int)Regularity * 397) ^ Regular;
				}
			}
		}
	}
}
