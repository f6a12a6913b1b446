/*
 * Buffers pending component states as an ordered list of component and value pairs under a private
 * lock. ConnectPage appends states, first dropping the latest buffered entry on the same channel
 * when that entry has the same parameter and ownership domain and the new component is validated
 * by bulk status, and then raises cancelDisposed. OrderFunction drains the whole buffer and
 * EnableSelection drains only a given number from the front. Both wrap the drained pairs in a
 * passed Arguments result built by DisconnectBitmap. Disposal clears the buffer.
 */
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Responsible for buffering the SET component states for a device.
	/// </summary>
	internal sealed class MenuSiteMethodTree : MethodOptionsMethodTree
	{
		#region Fields

		private readonly object previousLine = new object();
		private readonly List<KeyValuePair<RenraTroDeviceComponent, object>> logCollection = new List<KeyValuePair<RenraTroDeviceComponent, object>>();

		#endregion

		#region Internal and Private Methods

		internal bool ResolveStub()
		{
			lock (this.previousLine)
			{
				return this.logCollection.Count > 0;
			}
		}

		internal Arguments OrderFunction()
		{
			Arguments outputCollection = null;

			lock (this.previousLine)
			{
				outputCollection = new Arguments(Result.Passed, EditorDesignerMethodTree.DisconnectBitmap(this.logCollection, false));

				this.ShowEmulator(TraceEventType.Verbose, "Pulling buffered states: {0}.", outputCollection);

				this.logCollection.Clear();
			}

			return outputCollection;
		}

		internal Arguments EnableSelection(int outputCollection)
		{
			Arguments childWrapper = null;

			lock (this.previousLine)
			{
				// Take and Skip split the buffer at the count: with five buffered states and a
				// count of two, the first two are returned and the last three stay in order; a
				// count at or above the length drains everything.
				var previousLine = this.logCollection.Take(outputCollection).ToList();
				var insertPackage = this.logCollection.Skip(outputCollection).ToList();

				childWrapper = new Arguments(Result.Passed, EditorDesignerMethodTree.DisconnectBitmap(previousLine, false));

				this.ShowEmulator(TraceEventType.Verbose, "Pulling buffered states: {0}.", childWrapper);

				this.logCollection.Clear();

				this.logCollection.AddRange(insertPackage);
			}

			return childWrapper;
		}

		internal bool InsertToolbox(RenraTroDeviceComponent outputCollection, object childWrapper)
		{
			return this.ConnectPage(new List<KeyValuePair<RenraTroDeviceComponent, object>> { new KeyValuePair<RenraTroDeviceComponent, object>(outputCollection, childWrapper) });
		}

		internal bool ConnectPage(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> outputCollection)
		{
			PriroraAssert.Assert(outputCollection != null);

			lock (this.previousLine)
			{
				foreach (var bufferedState in outputCollection)
				{
					var component	  = bufferedState.Key;
					var currentLocale = bufferedState.Value;

					// Only the last entry on the same channel is checked, so an older entry for
					// the same parameter stays if a different parameter on that channel was
					// buffered after it.
					var indexCurrentBufferedState = this.logCollection.FindLastIndex(x => x.Key.Id.Channel == component.Id.Channel);
					if (component.IsValidatedByBulkStatus && indexCurrentBufferedState >= 0)
					{
						if (this.logCollection[indexCurrentBufferedState].Key.Id.ParameterId == component.Id.ParameterId
							&& this.logCollection[indexCurrentBufferedState].Key.Id.OwnershipDomainId == component.Id.OwnershipDomainId)
						{
							// Remove any current buffered values for this component since they will be stale.
							this.ShowEmulator(TraceEventType.Verbose, "Removing previously Buffered State for {0}.", component);

							this.logCollection.RemoveAt(indexCurrentBufferedState);
						}
					}

					this.logCollection.Add(bufferedState);

					this.ShowEmulator(TraceEventType.Verbose, "Buffered {0} for {1}.", currentLocale, component);
				}
			}

			// The event is raised outside the lock, once per call, even when the input was empty.
			this.ExitServer();

			return true;
		}

		#endregion

		#region Events

		public event EventHandler cancelDisposed;

		private void ExitServer()
		{
			this.cancelDisposed?.Invoke(this, EventArgs.Empty);
		}

		protected override void ReducePackage(bool outputCollection)
		{
			try
			{
				if (outputCollection)
				{
					lock (this.previousLine)
					{
						this.logCollection.Clear();
					}
				}
			}
			finally
			{
				base.ReducePackage(outputCollection);
			}
		}

		#endregion
	}
}
