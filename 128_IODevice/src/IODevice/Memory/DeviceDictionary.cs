using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Represents low-level access to an in-game memory address that is supposed to contain a zero-terminated string.
	/// </summary>
	/// <typeparam name="T">Type parameter of the encapsulated low-level memory interface.</typeparam>
	public sealed class DeviceDictionary<T> : BuilderLoader where T : struct
	{
		/** <summary>Initializes static members of the <see cref="DeviceDictionary&lt;T&gt;" /> class.</summary> */
		static DeviceDictionary() { }

		/** <summary>Initializes a new instance of the <see cref="DeviceDictionary&lt;T&gt;"/> class.</summary>
		  * <param name="queryID">The context providing access to the memory.</param>
		  * <param name="b">Address of the memory represented by this object.</param>
		  * <param name="sessionCache">Name of this object.</param>
		  * <param name="uriHandle">Value passed to each per-address object controlling the memory.</param> */
		public DeviceDictionary(RegistryFactory.ReferenceTree queryID, UInt32 b, String sessionCache, T uriHandle)
			: base(queryID, b, 2, sessionCache) {

			// Two words per address, unlike PaneQueue's one; every site receives the same
			// uriHandle value.
			NavigateCondition(CreateSites(uriHandle));

			// Deployment follows registration so all sites exist first.
			DeployQueue();
		}
		IEnumerable<DiskSite<T>> CreateSites(T queryID) {
			return GenerateSolution.Select(i => new DiskSite<T>(this, (UInt16)i, ProcessFunction, queryID)).ToArray();
		}
	}
}
