/*
 * Receives firmware update progress messages and turns them into progress popups. The constructor
 * wires up a version-data builder, an update stream over the connection and a publisher on that
 * stream, and registers OnFirmwareUpdateProgress under 75. Each message's stage code is mapped to
 * a text. That text is published and traced, and when the stage is not successful it decrements
 * the shared counter ConnectionTable.nextPropStore.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Threading;

namespace AudioEngine {
	public sealed class SelectionConverter
	{
		private readonly PartitionAttribute progressPublisher;

		private readonly TemplateStream updateStream;

		private readonly Partition versionDataBuilder;

		private readonly ActivatorInfo connection;

		public SelectionConverter(ActivatorInfo connection, DialogProvider dialogProvider)
		{
			this.connection = connection;
			this.versionDataBuilder = new Partition();
			this.updateStream = new TemplateStream(this.connection, dialogProvider);
			this.progressPublisher = new PartitionAttribute(this.updateStream);
			this.connection.TestClient(75, new FormSite.BookmarkCollection(OnFirmwareUpdateProgress));
		}

		internal TemplateStream PrintStub
		{
			get
			{
				return this.updateStream;
			}
		}

		public IBuildsFirmwareVersionData DisconnectAspect
		{
			get
			{
				return this.versionDataBuilder;
			}
		}

		private void OnFirmwareUpdateProgress(PathList message)
		{
			string item;
			// Messages whose DisposeWindow the connection does not accept are ignored.
			if (!this.connection.DisposeOutline(message.DisposeWindow))
			{
				return;
			}
			int num = message.IncreaseWindow();
			int sequenceNum = message.IncreaseWindow();
			bool success = true;
			// The stage code is cast straight to Toolbox by value, so 3 maps to wrapperDisposed,
			// "Saving new firmware". Code 0 and codes outside 0 to 6 publish nothing.
			SelectionConverter.Toolbox toolbox = (SelectionConverter.Toolbox)num;
			switch (toolbox)
			{
				case SelectionConverter.Toolbox.nextPropStore:
				{
					return;
				}
				case SelectionConverter.Toolbox.syncObjectCache:
				{
					item = "Erasing current firmware";
					break;
				}
				case SelectionConverter.Toolbox.activeManager:
				{
					item = "ERROR: Erasing firmware failed";
					success = false;
					break;
				}
				case SelectionConverter.Toolbox.wrapperDisposed:
				{
					item = "Saving new firmware";
					break;
				}
				case SelectionConverter.Toolbox.firstName:
				{
					item = "ERROR: Saving firmware failed (1)";
					success = false;
					break;
				}
				case SelectionConverter.Toolbox.filterInitialized:
				{
					item = "ERROR: Saving firmware failed (2)";
					success = false;
					break;
				}
				case SelectionConverter.Toolbox.timerInstance:
				{
					item = "Firmware update complete (device power cycle required)";
					// The completion stage is also marked unsuccessful, so it too decrements the
					// counter.
					success = false;
					break;
				}
				default:
				{
					return;
				}
			}
			this.progressPublisher.ExtractAddin(new ProgressPopupValueEventArgs(success, item, sequenceNum));
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, item);
			if (!success)
			{
				// Interlocked keeps the decrement of the shared static field atomic.
				Interlocked.Decrement(ref ConnectionTable.nextPropStore);
			}
		}

		public enum Toolbox
		{
			nextPropStore,
			syncObjectCache,
			activeManager,
			wrapperDisposed,
			firstName,
			filterInitialized,
			timerInstance
		}
	}
}
