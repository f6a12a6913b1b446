/*
 * Wraps one adder from the DSP engine's pool as a process block with one input per InputSignal
 * value and a single output. Every input route is stored in a dictionary, but the adder only
 * receives what the owning IconEditor currently wants. Talkback goes to adder input 1,
 * LocalTalkback to input 2, and whichever of Main, Tone or Ident CopyFunction selects goes to
 * input 0. Output slot lookups, init, resends and connection checks are passed straight to the
 * adder.
 */
namespace AudioServer
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using PRIRORA.AudioEngineLib;
	using PRIRORA.AudioServer.AudioUtilsLib;
	using PRIRORA.UtilsLib;
	using InputSignal = PartitionScope.InputSignal;

	internal class StoreQueue : ProcessBlock, IDisposable
	{
		/// <summary>
		/// Maps each input index to its stored route. ExitReference fills it with silence for each
		/// index, and parentLog guards it.
		/// </summary>
		private readonly Dictionary<int, int> generatorInstance = new Dictionary<int, int>();
		private readonly object parentLog = new object();

		private readonly IconEditor wrapperMap;
		private readonly AdderProcess syncObjectToken;

		protected StoreQueue(IconEditor queryHeader, AdderProcess currentKeywords)
			: base(RegistryQueue.OrderDevice, currentKeywords.Num)
		{
			ExitReference();
			this.wrapperMap = queryHeader;
			this.syncObjectToken = currentKeywords;
		}

		/// <summary>
		/// The block's input count equals the number of InputSignal values.
		/// </summary>
		private static readonly int logAvailable = Enum.GetValues(typeof(InputSignal)).Length;
		/// <summary>
		/// Adder input slots: 0 for the selected main, tone or ident signal, 1 for talkback and 2
		/// for local talkback.
		/// </summary>
		private static readonly int childAddress = 0;
		private static readonly int nextVersion = 1;
		private static readonly int messageInitialized = 2;

		private void ExitReference()
		{
			lock (this.parentLog)
			{
				for (int i = 0; i < StoreQueue.logAvailable; ++i)
				{
					this.generatorInstance[i] = FixedRoutes.SILENCE;
				}
			}
		}

		public double SelectPartition
		{
			// These write-only values are set by IconEditor: the dim or unity main level, then the
			// on/off levels for talkback and local talkback.
			set => this.syncObjectToken.Gain = value;
		}

		public double DeployGroup
		{
			set => this.syncObjectToken.GainB = value;
		}

		public double ResolveTemplate
		{
			set => this.syncObjectToken.GainC = value;
		}

		/// <summary>
		///  Create a new StoreQueue, and grab an adders for the process.
		/// </summary>
		public static StoreQueue SplitConnection(IconEditor queryHeader)
		{
			// Returns null when the pool has no free adder, so callers must handle a missing
			// block.
			var addersFindConnection = DspEngine.AddCommand.Adders.Allocate();
			if (addersFindConnection == null)
			{
				return null;
			}

			var newStoreQueue = new StoreQueue(queryHeader, addersFindConnection) { Used = true };

			return newStoreQueue;
		}

		public static void ListDirectory(StoreQueue queryHeader)
		{
			queryHeader.Dispose();
		}

		public void Dispose()
		{
			// free adders
			DspEngine.AddCommand.Adders.Free(this.syncObjectToken);
			this.Used = false;
		}

		public override int NumInputs => StoreQueue.logAvailable;

		public override int NumOutputs => 1;

		public override int GetInputRoute(int input)
		{
			int route;
			lock (this.parentLog)
			{
				route = this.generatorInstance.TryGetValueOrDefault(input, FixedRoutes.SILENCE);
			}
			return route;
		}

		public override void SetInputRoute(int input, int route)
		{
			lock (this.parentLog)
			{
				// The route is kept even when FormatConfig does not forward it, so a later
				// reselection can still apply it.
				this.generatorInstance[input] = route;
			}
			this.FormatConfig(input);
		}

		public void EditPage()
		{
			this.ReduceRegistry();
		}

		private void FormatConfig(int queryHeader)
		{
			// For example, a Tone route that arrives while Ident is selected is stored but not
			// sent. Once Tone wins, ReduceRegistry forwards it to input 0.
			InputSignal routeSignal = PartitionScope.FindStore(queryHeader);

			int? adderInput = null;
			switch (routeSignal)
			{
				case InputSignal.Main:
				case InputSignal.Tone:
				case InputSignal.Ident:
					if (routeSignal == this.wrapperMap.CopyFunction())
					{
						adderInput = StoreQueue.childAddress;
					}
					break;

				case InputSignal.Talkback:
					adderInput = StoreQueue.nextVersion;
					break;

				case InputSignal.LocalTalkback:
					adderInput = StoreQueue.messageInitialized;
					break;

				default:
					PriroraAssert.Assert(false, "UpdateDspAdderInputRoute missing handler for " + routeSignal);
					break;
			}

			if (adderInput != null)
			{
				int groupRoute;

				lock (this.parentLog)
				{
					// A missing entry is logged and treated as silence.
					if (!this.generatorInstance.TryGetValue(queryHeader, out groupRoute))
					{
						groupRoute = FixedRoutes.SILENCE;
						s_trace.TraceEvent(TraceEventType.Error, 0, "ToneIdTbProcess.UpdateDspAdderInputRoute failed to find stored route for input {0} ({1})", queryHeader, routeSignal);
					}
				}

				this.syncObjectToken.SetInputRoute((int) adderInput, groupRoute);
			}
		}

		private void ReduceRegistry()
		{
			this.FormatConfig(PartitionScope.PublishDeployment(this.wrapperMap.CopyFunction()));
		}

		public override int GetOutputSlot(int output)
		{
			return this.syncObjectToken.GetOutputSlot(output);
		}

		public override void Init()
		{
			this.syncObjectToken.Init();
		}

		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			this.syncObjectToken.ResendMessages(connectionsForResend);
		}

		public override bool Check(Connection connection)
		{
			return this.syncObjectToken.Check(connection);
		}
	}
}
