using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
	/// <summary>
	/// Base class of objects bound to a device driver.
	/// </summary>
	public abstract class SelectionSerializer : IDisposable
	{
		#region PROPERTIES
		/// <summary>
		/// Parent device driver
		/// </summary>
		public TeltanexToken DeviceDriver
		{
			get { return this.deviceDriver; }
			private set { this.deviceDriver = value; }
		}

		/// <summary>
		/// Address of the node hosting the device
		/// </summary>
		public PRIRORA.SolraLor.Address DisableNode
		{
			get
			{
				// Copy the property into a local so the null check and the use read the same
				// value.
				var device = DeviceDriver;
				if (device != null)
				{
					var host = device.HideControl;
					if (host != null) return host.Address;
				}
				// With no driver or no hosting node, the fully masked address is returned instead
				// of null, so callers always get an address.
				return Address.FullyMasked;
			}
		}

		/// <summary>
		/// The flow of this device
		/// </summary>
		public SignalFlows ChangeMethod
		{
			get
			{
				var device = DeviceDriver;
				// No driver means no flow, so both FindDockingPane and CleanTextFile read false.
				return (device != null) ? device.DeployDockingPane : SignalFlows.None;
			}
		}

		/// <summary>
		/// Is this an input device
		/// </summary>
		public bool FindDockingPane { get { return this.ChangeMethod.HasFlag(SignalFlows.Input); } }

		/// <summary>
		/// Is this an output device
		/// </summary>
		public bool CleanTextFile { get { return this.ChangeMethod.HasFlag(SignalFlows.Output); } }
		#endregion

		private TeltanexToken deviceDriver;

		#region CONSTRUCTOR

		/// <summary>
		/// Create a new instance of a SelectionSerializer object.
		/// </summary>
		/// <param name="deviceDriver">The parent device driver.</param>
		protected SelectionSerializer(TeltanexToken deviceDriver)
		{
			DeviceDriver = deviceDriver;
		}

		/// <summary>
		/// The finalizer passes false so that managed references are not touched while the object
		/// is being collected.
		/// </summary>
		~SelectionSerializer() { RebuildNode(false); }

		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		public void Dispose()
		{
			RebuildNode(true);
			// Once managed cleanup has run, the finalizer is not needed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		/// <param name="disposing">Set true to dispose of all managed objects. Set false otherwise.</param>
		protected virtual void RebuildNode(bool disposing)
		{
			// The driver reference is only cleared on explicit disposal; after that DisableNode
			// and ChangeMethod fall back to their empty values.
			if (disposing)
			{
				this.DeviceDriver = null;
			}
		}
		#endregion

	}

    public class DeploymentHelper
    {
        public static readonly SeverityTraceSource childHandler = new SeverityTraceSource("IODevice.DeviceFactoryRegistry", true);
        private readonly List<IconLayout> factories = new List<IconLayout>();

        /// <summary>
        /// A copy is returned under the lock so callers can enumerate while factories are being
        /// added.
        /// </summary>
        public IEnumerable<IconLayout> RebuildStore { get { lock (this.factories) { return this.factories.ToArray(); } } }
        /// <summary>
        /// A classification supported by several factories appears once for each of them.
        /// </summary>
        public Classification[] AttachAssistant { get { return RebuildStore.SelectMany(GetClassifications).ToArray(); } }

        /// <summary>
        /// Returns false when the factory is already registered and true when it is added, so a
        /// factory is never listed twice.
        /// </summary>
        public bool DisconnectServer(IconLayout factory) { lock (this.factories) { if (this.factories.Contains(factory)) return false; this.factories.Add(factory); } return true; }

        /// <summary>
        /// Returns the first registered factory that maps the classification, paired with its first
        /// matching type, or null when none does.
        /// </summary>
        public Tuple<IconLayout, Type> AttachContext(Classification classification)
        {
            return RebuildStore
                .Select(factory => new ReferenceSerializer<IconLayout, Type[]>(factory, factory.SupportedClassifications.Where(pair => pair.Key.Equals(classification)).Select(pair => pair.Value).ToArray()))
                .Where(HasMatches).Select(GetFirstMatch).FirstOrDefault();
        }

        private static IEnumerable<Classification> GetClassifications(IconLayout factory) 
        {
            return factory.SupportedClassifications.Keys; 
        }

        private static bool HasMatches(ReferenceSerializer<IconLayout, Type[]> match) { return match.matches.Length > 0; }

        private static Tuple<IconLayout, Type> GetFirstMatch(ReferenceSerializer<IconLayout, Type[]> match) { return Tuple.Create(match.factory, match.matches[0]); }
    }
}
