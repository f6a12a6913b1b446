/*
 * Brings components into sync by calling SynchroniseState on each component from the lookup whose
 * state is not synchronised. The calls are wrapped in a StartBuffering and StopBuffering pair on
 * the state buffer, with this object passed to both. Synchronise returns false when nothing was
 * pending.
 */
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Responsible for synchronises the state of all components within a particular device with the hardware.
	/// </summary>
	internal sealed class SymbolStackMethodTree : MethodOptionsMethodTree, ISynchronises
	{
		#region Fields

		private ILooksUpComponents outputCollection;
		private IBuffersTxComponentStates childWrapper;

		#endregion

		#region Constructors

		internal SymbolStackMethodTree(ILooksUpComponents outputCollection, IBuffersTxComponentStates childWrapper)
		{
			this.outputCollection = outputCollection;
			this.childWrapper = childWrapper;
		}

		#endregion

		#region ISynchronises Implementation

		public bool IsSynchronised => !InsertPackage.Any();

		public bool Synchronise()
		{
			// Takes one snapshot, so the components handled are those pending at this moment, even
			// if states change during the loop.
			var insertPackage = this.InsertPackage.ToArray();

			if (insertPackage.Length == 0)
			{
				return false;
			}

			this.FormatTextFile(insertPackage);

			return true;
		}

		#endregion

		#region Implementation

		private void FormatTextFile(RenraTroDeviceComponent[] outputCollection)
		{
			this.ShowEmulator(TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", outputCollection.Length);

			this.childWrapper.StartBuffering(this);
			try
			{
				foreach (var component in outputCollection)
				{
					component.SynchroniseState();
				}
			}
			finally
			{
				// StopBuffering runs in finally, so buffering ends even when a component throws
				// part way through.
				this.childWrapper.StopBuffering(this);
			}
		}

		/// <summary>
		/// Each access copies the lookup's dictionary and filters it again, so IsSynchronised and
		/// Synchronise each see the current state.
		/// </summary>
		private System.Collections.Generic.IEnumerable<RenraTroDeviceComponent> InsertPackage => this.outputCollection.ComponentsById.Values.Where(x => !x.StateIsSynchronised).ToArray();

		#endregion

		#region Overrides of MethodOptionsMethodTree

		protected override void ReducePackage(bool outputCollection)
		{
			try
			{
				if (outputCollection)
				{
					this.outputCollection = null;
					this.childWrapper	  = null;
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
