using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Represents low-level access to an in-game memory address that is supposed to contain a zero-terminated string.
	/// </summary>
	public sealed class PaneQueue : BuilderLoader
	{
		/** <summary>Initializes a new instance of the <see cref="PaneQueue"/> class.</summary>
		  * <param name="queryID">The context providing access to the memory.</param>
		  * <param name="activeFont">Address of the memory represented by this object.</param>
		  * <param name="sessionCache">Name of this object.</param>
		  * <param name="uriHandle">Value passed to each per-address object controlling the memory.</param>
		  * <param name="pathCache">Value indicating whether resource converters should control the memory instead. Defaults to <see langword="false"/>.</param> */
		public PaneQueue(RegistryFactory.ReferenceTree queryID, UInt32 activeFont, String sessionCache, Boolean uriHandle, Boolean pathCache = false)
			: base(queryID, activeFont, 1, sessionCache) {

			// Each helper or converter controls one address of the range produced by the base
			// class; converters ignore uriHandle.
			var list = pathCache ? CreateConverters() : CreateHelpers(uriHandle);
			NavigateCondition(list);

			// Called only after the per-address objects are registered, so deployment sees the
			// complete set.
			DeployQueue();
		}

		IEnumerable<ServerEditor> CreateHelpers(Boolean queryID) {
			// Indices are narrowed to UInt16, so they are assumed to fit the 16-bit address part.
			return GenerateSolution.Select(i => new EditorHelper(this, (UInt16)i, ProcessFunction, queryID)).ToArray();
		}

		IEnumerable<ServerEditor> CreateConverters() {
			return GenerateSolution.Select((Func<Int32, ResourceConverter>)(CreateConverter)).ToArray();
		}

		ResourceConverter CreateConverter(Int32 queryID) {
			return new ResourceConverter(this, (UInt16)queryID, ProcessFunction);
		}
	}
}
