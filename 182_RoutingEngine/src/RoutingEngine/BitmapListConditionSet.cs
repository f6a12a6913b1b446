/*
 * Holds a streaming context and a streamed signal specifier behind settable properties and drops
 * both references when disposed.
 */
using System;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine

{
	sealed class BitmapListConditionSet:
		DisposableObject
	{
		private IStreamingContext context;
		private ISpecifiesStreamedSignal streamedSignalSpecifier;

		#region Constructors
		public BitmapListConditionSet(IStreamingContext context, ISpecifiesStreamedSignal streamedSignalSpecifier)
		{
			Context = context;
			StreamedSignalSpecifier = streamedSignalSpecifier;
		}

		#endregion

		#region Public Properties
		public IStreamingContext Context {
			get { return context; }
			set { context = value; }
		}

		public ISpecifiesStreamedSignal StreamedSignalSpecifier {
			get { return streamedSignalSpecifier; }
			set { streamedSignalSpecifier = value; }
		}
		#endregion

		#region Dispose Support

		/// <summary>
		/// Base disposal runs in finally, so it still happens if clearing a property throws; the
		/// references are cleared only when canDisposeManagedResources is true.
		/// </summary>
		protected override void Dispose(Boolean canDisposeManagedResources)
		{
			try {
				if (canDisposeManagedResources) {
					Context = null;
					StreamedSignalSpecifier = null;
				}
			} finally {
				base.Dispose(canDisposeManagedResources);
			}
		}
		#endregion
	}
}
