/*
 * Declares a contract that exposes ConnectTreeNode and a read-only LastResetTime.
 */
using System;

namespace PRIRORA.Diagnostics {
	public interface VectorType {
		void ConnectTreeNode();
		DateTime LastResetTime { get; }
	}
}
