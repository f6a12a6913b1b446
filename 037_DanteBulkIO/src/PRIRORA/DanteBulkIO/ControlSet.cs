/*
 * Declares an interface for supplying the Dante virtual tie-lines address, plus an abstract base
 * that implements it explicitly, so the getter is reachable only through the interface and throws
 * NotSupportedException.
 */
using System;

using PRIRORA.SolraLor;
using PRIRORA.DanteBulkIO;

namespace PRIRORA.DanteBulkIO {
	interface IProvidesDanteVirtualTieLinesAddress {
		/// <summary>Gets the Address of the Dante Virtual TieLines.</summary>
		Address DanteVirtualTieLinesAddress { get; }
	}
}

namespace DanteBulkIO {
	abstract class VirtualTieLinesAddressProvider : IProvidesDanteVirtualTieLinesAddress {
		protected VirtualTieLinesAddressProvider() {
		}

		Address IProvidesDanteVirtualTieLinesAddress.DanteVirtualTieLinesAddress {
			get { throw new NotSupportedException(); }
		}
	}
}
