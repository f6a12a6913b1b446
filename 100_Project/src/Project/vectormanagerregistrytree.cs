/*
 * An exception type whose two constructors pass a message, and optionally an inner exception,
 * straight to System.Exception.
 */
using System;

namespace Project {
	public class VectorManagerRegistryTree : System.Exception {
		public VectorManagerRegistryTree(string urlList, System.Exception cancelInitialized)
			: base(urlList, cancelInitialized) {}

		public VectorManagerRegistryTree(string urlList) : base(urlList) {}
	}
}
