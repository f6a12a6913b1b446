/*
 * Routing source for the currently active input of external monitor section 1 or 2, named for
 * example "Ext 2 - Current Active Input". Output slot lookups go to OutlineTable.ProcessForm with
 * the external number. The constructor subscribes to that external's slot-change event on the
 * table. Each event is handled on a background task chained behind the previous one, so updates
 * run one after another in arrival order, and any exception is logged.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DspIO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class StubLoader : ImageProvider
	{
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("MonitorSectionActiveExternalInputSource");

		private readonly string sourceName;

		private readonly int id;
		private readonly OutlineTable outlineTable;

		private Task updateTask;

		public StubLoader(int externalNum, OutlineTable route)
			: base(MonitorSectionFormatCategory.Main)
		{
			sourceName = "Ext " + externalNum + " - Current Active Input";
			id = externalNum;
			outlineTable = route;

			// Only 1 and 2 are valid; any other number asserts and leaves the source without a
			// subscription.
			if (externalNum == 1)
			{
				route.userDataCollectionAndparentLock += OnOutputSlotChanged;
			}
			else if (externalNum == 2)
			{
				route.valuesTokenAndparentLock += OnOutputSlotChanged;
			}
			else
			{
				PriroraAssert.Assert(false, "MonitorSectionActiveExternalInputSource given invalid ext section number " + externalNum);
			}
		}

		public override string RouteName => sourceName;

		public override bool GetDspOutputSlot(out int outputSlot, int leg)
		{
			return outlineTable.ProcessForm(id, leg, out outputSlot);
		}

		private void OnOutputSlotChanged(object o, DspSlotEventArgs dspSlotEventArgs)
		{
			// The first event starts a task; later ones are chained with ContinueWith, which runs
			// after the previous task finishes even if it faulted.
			if (updateTask == null)
				updateTask = Task.Run(() => ClosePartition(dspSlotEventArgs));
			else
				updateTask = updateTask.ContinueWith(t => ClosePartition(dspSlotEventArgs));
		}

		private void ClosePartition(DspSlotEventArgs dspSlotEventArgs)
		{
			// Catching here means a failed update is logged rather than leaving the chained task
			// faulted.
			try
			{
				ThreadManager.AddAndSetDebugName(
					"MonitorSectionActiveExternalInputSource.OutputSlotChangedTask");
				UncheckStore(dspSlotEventArgs);
			}
			catch (Exception exception)
			{
				Log.TraceEvent(
					TraceEventType.Error,
					0,
					"MonitorSectionActiveExternalInputSource.OutputSlotChangedTask: Got exception: {0}",
					exception);
			}
			finally
			{
				// The debug name is cleared in finally so the pool thread does not keep it after
				// this update.
				ThreadManager.ClearDebugName();
			}
		}
	}
}
