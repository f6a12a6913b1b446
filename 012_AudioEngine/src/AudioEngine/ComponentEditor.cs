/*
 * Defines a two-input scope command whose settings live in the CommandAttribute base. The
 * constructor wires its connection descriptors, sets every input route to
 * MemoryCollection.cancelInitialized with inversion off, and then calls DisposeSymbol for the
 * remaining defaults. HideNetwork packs the whole state into a ConfigQueue under the categoryID
 * lock and hands it to BuilderOptions.DeleteToolbox. AddView reports each setting to an
 * EditorConverter, and ReduceMethod pushes single zoom changes.
 */
namespace AudioEngine
{
	#region Command Base

	public class ComponentEditor : CommandAttribute
	{
		#region Constants

		public const int wrapperSet = 160;
		/// <summary>
		/// Twice wrapperSet, so 320; it is passed as the third PartitionStream argument.
		/// </summary>
		public const int urlEnabled = 2 * wrapperSet;

		#endregion

		#region Constructor

		public ComponentEditor(BuilderOptions urlList, int cancelInitialized)
			: base(urlList, cancelInitialized, RemoveForm(cancelInitialized), 2,
				  MemoryCollection.previousCaption, 4708, 4706, 4704, 
				  4710, 4712, 4722, 
				  4714, 4720, 4716)
		{
			userDataInitialized = new int[2];
			variableInstance = new bool[2];

			/// Construct JelCommand members
			reasonHandle = new System.Collections.Generic.List<MemoryQueue>();
			for(int indexValue = 0; indexValue < 2; ++indexValue)
			{
				// Each instance claims four consecutive slots, two per input: for
				// cancelInitialized 3, input 0 gets 12 and 13 and input 1 gets 14 and 15.
				int subIndex = 2*((cancelInitialized*2)+indexValue);
				reasonHandle.Add(new MemoryQueue
				{
					urlList = new ContextProvider(17, subIndex),
					cancelInitialized = new ContextProvider(17, subIndex + 1)
				});
			}

			/// Construct JelCommandIn members
			propStoreCache = new System.Collections.Generic.List<PartitionStream>()
			{
				new PartitionStream(20, cancelInitialized, urlEnabled)
			};

			for(int index = 0; index < userDataInitialized.Length; ++index)
			{
				userDataInitialized[index] = MemoryCollection.cancelInitialized;
				variableInstance[index] = false;
			}

			DisposeSymbol();
		}

		/// <summary>
		/// Builds the two descriptors handed to the base constructor, type 19 first and type 18
		/// second, both keyed by the instance number.
		/// </summary>
		private static System.Collections.Generic.List<ContextProvider> RemoveForm(int urlList)
		{
			System.Collections.Generic.List<ContextProvider> reasonHandle = new System.Collections.Generic.List<ContextProvider>();
			reasonHandle.Add(new ContextProvider(19, urlList));
			reasonHandle.Add(new ContextProvider(18, urlList));
			System.Collections.Generic.IEnumerable<ContextProvider> returns = reasonHandle;
			return returns as System.Collections.Generic.List<ContextProvider>;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Resets only the scalar settings; the per-input route and invert arrays are set in the
		/// constructor and are left untouched here.
		/// </summary>
		public sealed override void DisposeSymbol()
		{
			containerCollection = false;
			timerInitialized = colorDisposed;
			nextOutput = 0;
			previousLock = 0f;
			queryEnabled = 1f;
			pathToken = 1f;
		}

		public override void HideNetwork(BuilderOptions urlList)
		{
			lock (categoryID)
			{
				// The values below are written in a fixed order, with both per-input loops bounded
				// by AllocateActivator, so changing this sequence changes what the queue holds.
				ConfigQueue loadQueue = ConfigQueue.UnregisterEditor(4700, 128);
				loadQueue.DisconnectDialog(SaveDialog);
				loadQueue.QuoteOptions(userDataID);
				for (int index = 0; index < AllocateActivator; ++index)
				{
					loadQueue.DisconnectDialog(userDataInitialized[index]);
				}
				loadQueue.QuoteOptions(containerCollection);
				loadQueue.ExtractBuilder(timerInitialized);
				loadQueue.RebuildImage(nextOutput);
				loadQueue.CheckMenuItem(previousLock);
				loadQueue.CheckMenuItem(queryEnabled);
				for (int index = 0; index < AllocateActivator; ++index)
				{
					loadQueue.QuoteOptions(variableInstance[index]);
				}
				loadQueue.CheckMenuItem(pathToken);
				urlList.DeleteToolbox(loadQueue, false);
			}
		}

		#endregion

		#region Properties

		public float ReduceMethod
		{
			// Stores the zoom and forwards it under id 4718 while holding the same lock
			// HideNetwork uses, so a snapshot cannot interleave with the update.
			set { lock (categoryID) { pathToken = value; ReplaceRegistry(4718, pathToken); } }
		}

		#endregion

		#region Methods

		public override bool AddView(EditorConverter urlList)
		{
			// Each step is joined with &&, so the first call that returns false skips all later
			// reports and the method returns false.
			bool accumulator = DisableAddin(urlList, 4703,
				"Lissajous phase Scope used", userDataID);

			/// For each input:
			for (int indexValue = 0; indexValue < AllocateActivator; indexValue++)
			{
				accumulator = accumulator && CopyConnection(urlList, 4709,
					"Lissajous phase scope input route", indexValue, indexValue, userDataInitialized[indexValue]);
				accumulator = accumulator && CopyNode(urlList, 4717,
					"Lissajous phase scope phase invert", indexValue, indexValue, variableInstance[indexValue]);
			}

			accumulator = accumulator && DisableAddin(urlList, 4707,
				"Lissajous phase Scope in state", containerCollection);
			accumulator = accumulator && AddAssistant(urlList, 4705,
				"Lissajous phase scope sample rate", timerInitialized);
			accumulator = accumulator && QuoteAspect(urlList, 4711,
				"Lissajous phase scope meter type", nextOutput);
			accumulator = accumulator && QuoteStub(urlList, 4713,
				"Lissajous phase scope peak hold time", previousLock);
			accumulator = accumulator && QuoteStub(urlList, 4715,
				"Lissajous phase scope leq time", queryEnabled);
			accumulator = accumulator && QuoteStub(urlList, 4719,
				"Lissajous phase scope zoom", pathToken);

			return accumulator;
		}

		#endregion
	}

	#endregion
}
