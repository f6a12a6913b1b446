using System;
using System.Collections.Generic;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.ConMon
{
	/// <summary>
	///     Collection of vendor specific packet handler/parsers that are selected based on the vendorOUI in the packet.
	/// </summary>
	public class VendorMessageHandlerCollection
	{
		/// <summary>
		/// Keyed by VendorId, so each vendor has at most one handler; the first registered for an
		/// ID wins. The dictionary has no locking, so registration should finish before lookups run
		/// on other threads.
		/// </summary>
		private readonly Dictionary<VendorId, VendorMessageHandler> handlers = new Dictionary<VendorId, VendorMessageHandler>();

		private VendorMessageHandlerCollection() { }

		/// <summary>
		///     Used to retrieve the sole instance of this Singleton class.
		/// </summary>
		public static VendorMessageHandlerCollection Instance
		{
			get { return instance.Value; }
		}

		/// <summary>
		///     Registers a vendor specific message hander/parser with the VendorMessageHandlerCollection, ignores duplicates.
		/// </summary>
		/// <param name="vendorMessageHandler"> The VendorMessageHandler to be associated with its VendorID. </param>
		public void RegisterVendorMessageHandler(VendorMessageHandler vendorMessageHandler)
		{
			if (vendorMessageHandler == null) return;
			// A later handler with the same VendorId is dropped silently rather than replacing the
			// existing one, since Dictionary.Add would throw on a duplicate key.
			if (handlers.ContainsKey(vendorMessageHandler.VendorId))
				return; // don't allow for duplicate registrations

			handlers.Add(vendorMessageHandler.VendorId, vendorMessageHandler);
		}

		/// <summary>
		///     Retrieves the vendor specific message hander/parser associated with the specified Vendor ID if any, will NOT throw
		///     if there is not vendor specific packet parser, will return null.
		/// </summary>
		/// <param name="vendorId"> The VendorId of the desired vendor specific packet parser. </param>
		/// <returns>The handler to be used to parse the packet, or null if there is no match.</returns>
		public VendorMessageHandler GetHandler(VendorId vendorId)
		{
			if (handlers.ContainsKey(vendorId))
			{
				return handlers[vendorId];
			}

			// Callers must check for null; an unknown vendor is a normal case, not an error.
			return null;
		}

		/// <summary>
		/// Lazy creates the single instance on first access to Instance, and its default mode makes
		/// that creation thread-safe.
		/// </summary>
		private static readonly Lazy<VendorMessageHandlerCollection> instance = new Lazy<VendorMessageHandlerCollection>(() => new VendorMessageHandlerCollection());
	}
}
