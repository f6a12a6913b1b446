/*
 * A real-valued knob function that keeps a lock-guarded set of DiskContext listeners in step with
 * an extra "Automatic" control assigned to the same assigner function. When the control's prepare
 * arguments change, they are pushed to every listener through JoinFunction. When its display
 * changes, the knob's last displayed value goes to each listener's displays. Values a listener
 * raises on firstValues are sent back out through the control. A listener added later is brought
 * up to date at once with the stored prepare arguments and the last displayed value. Hardware
 * updates call IncreaseProject on the package object.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class BitmapToken : RealGenericFunction
	{
		#region Public Fields

		// Limit of 50mV = -40 dBFS
		private const double childGenerator = -40.0;

		private const double queryID = 40.0;

		// 0dB
		private const double parentHandler = 0.0;

		/// <summary>
		/// Three mapping points for the knob function, each pairing one of the level constants with
		/// an integer.
		/// </summary>
		private static readonly MappedRangeKnobGenericAssignerFunction.MappedValue syncObjectMap = new MappedRangeKnobGenericAssignerFunction.MappedValue(childGenerator, 100);
		private static readonly MappedRangeKnobGenericAssignerFunction.MappedValue uriCollection= new MappedRangeKnobGenericAssignerFunction.MappedValue(queryID, 1);
		private static readonly MappedRangeKnobGenericAssignerFunction.MappedValue childCaption = new MappedRangeKnobGenericAssignerFunction.MappedValue(parentHandler, 50);
		/// <summary>
		/// The default equals parentHandler, the 0dB level.
		/// </summary>
		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);

		#endregion Public Fields

		#region Private Fields

		private readonly MethodQueue.PackageEventArgs currentPath;
		private static readonly string[] nextUri = new[] { "Dpth", "Depth", "Slave Depth" };
		private readonly AutoEventAssignerControl rootLog;
		/// <summary>
		/// Lock object taken around every add, remove and copy of colorMap.
		/// </summary>
		private readonly object firstUrl = new object();
		/// <summary>
		/// Latest prepare arguments from the control, kept so they can be replayed to listeners
		/// added later; null until the first PrepareChanged.
		/// </summary>
		private PrepareEventArgs lockID;
		/// <summary>
		/// Listeners registered through FormatWindow and removed through ConnectStream.
		/// </summary>
		private readonly HashSet<DiskContext> colorMap = new HashSet<DiskContext>();

		#endregion Private Fields

		#region Public Constructors

		public BitmapToken(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MethodQueue.PackageEventArgs activeNames, AutoSection colorEnabled) : base(windowCount, childGenerator, queryID)
		{
			PriroraAssert.Assert (activeNames != null);
			this.currentPath = activeNames;

			this.SetFunctions(new MappedRangeKnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsNothing, nextUri, this, syncObjectMap, uriCollection, childCaption, true), new OffsetRealSnapshotStorageGenericStorage(this, colorEnabled), new NoGenericGrouping(this));

			rootLog = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerMaster, syncObjectLength, 0);

			// The handlers are attached before the control is assigned to this knob's assigner
			// function.
			rootLog.PrepareChanged += FreeStream;
			rootLog.DisplayChanged += InsertSolution;

			Assigner.TheAssigner.Assign(rootLog, GenericAssignerFunction);
		}

		// Cope with the fact the collection may be modified while enumerating it
		private IEnumerable<DiskContext> CleanFile()
		{
			lock (firstUrl)
			{
				// The copy is made under the lock and then returned, so the callers' loops run
				// over the copy without holding the lock while FormatWindow or ConnectStream
				// change the set.
				return new HashSet<DiskContext>(colorMap);
			}
		}

		private void FreeStream(object nameToken, PrepareEventArgs reasonCount)
		{
			// Stored even when null, so a listener added later receives no earlier arguments.
			lockID = reasonCount;

			if (lockID != null)
			{
				foreach (DiskContext e in CleanFile())
				{
					e.JoinFunction(lockID);
				}
			}
		}

		private void InsertSolution(object nameToken, ValueEventArgs reasonCount)
		{
			// Reads the knob's last displayed value instead of the event argument, so nothing is
			// sent while no value has been displayed yet.
			ValueEventArgs syncObjectLength = GenericAssignerFunction.LastDisplayedValue;

			if (syncObjectLength != null)
			{
				foreach (DiskContext e in CleanFile())
				{
					e.SendToDisplays(syncObjectLength);
				}
			}
		}

		internal void FormatWindow(DiskContext nameToken)
		{
			PriroraAssert.Assert(nameToken != null);

			lock (firstUrl)
			{
				colorMap.Add(nameToken);
			}

			// Subscribes so that values raised by this listener reach PublishEmulator and go out
			// through the control.
			nameToken.firstValues += PublishEmulator;

			// The new listener receives the stored state at once instead of waiting for the next
			// change event.
			if (lockID != null)
			{
				nameToken.JoinFunction(lockID);
			}

			ValueEventArgs reasonCount = GenericAssignerFunction.LastDisplayedValue;

			if (reasonCount != null)
			{
				nameToken.SendToDisplays(reasonCount);
			}
		}

		internal void ConnectStream(DiskContext nameToken)
		{
			lock (firstUrl)
			{
				colorMap.Remove(nameToken);
			}

			// Unsubscribes only after the listener has left the set.
			nameToken.firstValues -= PublishEmulator;
		}

		private void PublishEmulator(ValueEventArgs nameToken)
		{
			rootLog.Send(nameToken);
		}

		#endregion Public Constructors

		protected override void UpdateHardware()
		{
			currentPath.IncreaseProject();
		}
	}
}
