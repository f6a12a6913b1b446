/*
 * Holds the state of a two-leg down mixer: eight input routes, plus per-leg input gains and output
 * gains. Setters update the local copy under the categoryID lock and send a command message.
 * HideNetwork writes the whole state into a status message with id 8100, and AddView checks both
 * gain sets of each leg against a converter. Output and leg slots are derived from SaveDialog.
 */
using System;
using System.Diagnostics;
using EditorConverter = IODevice.EditorConverter;
using BuilderOptions = Blacklight.BuilderOptions;

namespace AudioEngine
{
	using System.Collections.Generic;

	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;

	public sealed class EmulatorEventArgs : ConnectionEditor
	{
		public const Int32 colorList = 8;
		public const Int32 nextFont = 8;
		private const Int32 channelsPerLeg = 2;
		public const Int32 lockSet = 2;
		private const Int32 channelCount = 4;

		private const Int32 outputSlotOffset = 0;
		private const Int32 legSlotOffset = 2;
		public const Int32 lineList = 2;
		public const Int32 rootWrapper = 6;
		public const Int32 childId = 2;

		private readonly Int32[] inputRoutes = new Int32[colorList];
		/// <summary>
		/// channelCount / channelsPerLeg is 2, so both gain tables have two legs.
		/// </summary>
		private readonly Single[][] inputGains = new Single[channelCount / channelsPerLeg][];
		private readonly Single[][] outputGains = new Single[channelCount / channelsPerLeg][];

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("DownMixerProcess", true);

		private static List<ContextProvider> CreateContextProviders(Int32 index)
		{
			var returnValue = new List<ContextProvider>();
			// Each instance takes two consecutive providers: index 3 gets 6 and 7.
			var modelOffset = index * legSlotOffset;
			for (Int32 i = 0; i < (channelCount / channelsPerLeg); i++)
			{
				returnValue.Add(new ContextProvider(35, modelOffset + i));
			}

			return returnValue;
		}

		public EmulatorEventArgs(BuilderOptions builder, Int32 index)
			: base(builder, index, CreateContextProviders(index))
		{
			DisposeSymbol();
		}

		public sealed override void DisposeSymbol()
		{
			for (Int32 i = 0; i < inputRoutes.Length; i++)
			{
				inputRoutes[i] = MemoryCollection.cancelInitialized;
			}

			for (Int32 j = 0; j < (channelCount / channelsPerLeg); j++)
			{
				// Resets each leg to six zero input gains and two zero output gains. The new
				// arrays replace any passed in earlier through RemoveComponent or DetachReference.
				this.inputGains[j] = new Single[6];
				this.outputGains[j] = new Single[channelsPerLeg];
			}
		}

		public sealed override void HideNetwork(BuilderOptions builder)
		{
			lock (categoryID)
			{
				var activeItem = ConfigQueue.UnregisterEditor(8100, 128);

				// Message layout is SaveDialog, userDataID, the eight routes, then for each leg
				// its input gains followed by its output gains (6 and 2 values after a reset).
				activeItem.RebuildImage((UInt32)SaveDialog);
				activeItem.QuoteOptions(userDataID);

				Int32 i;
				foreach (Int32 portId in inputRoutes)
				{
					activeItem.RebuildImage((UInt32)portId);
				}

				for (i = 0; i < (channelCount / channelsPerLeg); i++)
				{
					foreach (var gainValue in this.inputGains[i])
					{
						var gainFloatValue = (Single)gainValue;
						activeItem.CheckMenuItem(gainFloatValue);
					}

					foreach (var outputGainValue in this.outputGains[i])
					{
						var outputGainFloatValue = (Single)outputGainValue;
						activeItem.CheckMenuItem(outputGainFloatValue);
					}
				}

				builder.DeleteToolbox(activeItem, false);
			}
		}

		public sealed override void InsertToolbar(Int32 input, Int32 route)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, $"{SaveDialog} : SetInputRoute - input {input}, route {route}");

			lock (categoryID)
			{
				// Valid inputs are 0 to 7. Others throw IndexOutOfRangeException from the array
				// before any command is sent.
				this.inputRoutes[input] = route;

				DeployProcess(8104, input, this.inputRoutes[input]);
			}
		}

		public sealed override Int32 ReplaceActivity(Int32 input)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, $"{SaveDialog} : GetInputRoute - input {input}");

			Int32 retVal;
			lock (categoryID)
			{
				retVal = this.inputRoutes[input];
			}

			return retVal;
		}

		private Int32 GetSlot(Int32 offset, Int32 index)
		{
			// Slot = previousFilter + 4 * SaveDialog + offset + index. With SaveDialog 1, output 1
			// gives previousFilter + 5 and leg index 0 gives previousFilter + 6.
			return MemoryCollection.previousFilter + (colorList / legSlotOffset) * SaveDialog + offset + index;
		}

		public sealed override Int32 SplitContext(Int32 output)
		{
			// Only outputs 0 and 1 have slots; any other output returns cancelInitialized.
			Int32 retVal = (output < channelsPerLeg) ? this.GetSlot(outputSlotOffset, output) : MemoryCollection.cancelInitialized;

			trace.TraceEvent(TraceEventType.Verbose, 0, "{0} : GetOutputSlot - output {1}, slot {2}", SaveDialog, output, retVal);

			return retVal;
		}

		public Int32 OpenPackage(Int32 index)
		{
			return this.GetSlot(legSlotOffset, index);
		}

		public override Int32 AllocateActivator => colorList;

		public override Int32 CopyVector => colorList;

		public sealed override Boolean AddView(EditorConverter converter)
		{
			Boolean isSuccess = true;

			for (Int32 i = 0; i < (channelCount / channelsPerLeg); i++)
			{
				// Both gain sets of every leg are checked even after a failure, and the result is
				// false if any check fails.
				isSuccess = !AddVector(converter, 8107, "down mix input sum gain", i, i, this.inputGains[i]) ? false : isSuccess;
				isSuccess = !AddVector(converter, 8109, "down mix output sum gain", i, i, this.outputGains[i]) ? false : isSuccess;
			}

			return isSuccess;
		}

		/// <summary>
		/// Builds a bracketed list with three decimals each: {1, 0.5} gives "[1.000, 0.500]". An
		/// empty array gives just "[".
		/// </summary>
		private static String FormatGains(Single[] gains)
		{
			String retVal = "[";
			for (Int32 i = 0; i < gains.Length; i++)
			{
				retVal += gains[i].ToString("0.000");
				retVal += i == gains.Length - 1 ? "]" : ", ";
			}

			return retVal;
		}

		public void RemoveComponent(Int32 leg, Single[] gains)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "dmix " + SaveDialog + " leg " + leg + ", ip gains : " + (FormatGains(gains)));
			// Stores the caller's array itself, so later changes by the caller alter what
			// HideNetwork sends. No lock is taken here, unlike InsertToolbar.
			this.inputGains[leg] = gains;
			SelectCondition(8106, leg, gains);
		}

		public void DetachReference(Int32 leg, Single[] gains)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "dmix " + SaveDialog + " leg " + leg + ", op gains : " + (FormatGains(gains)));
			// Same as RemoveComponent but for output gains, with command 8108.
			this.outputGains[leg] = gains;
			SelectCondition(8108, leg, gains);
		}
	}
}
