/*
 * Base for rehearsal path specifiers that reports no regularities and no displayed regulars.
 * Derived classes must supply the changed event.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using RehearseMode;

namespace PRIRORA
{
	namespace RehearseMode
	{
		abstract class RehearsalPathsSpecifierBase : ISpecifiesRehearsalPaths
		{
			protected RehearsalPathsSpecifierBase() {
			}

			public abstract event EventHandler<RegularityEventArgs>
				DisplayedRegularsChanged;

			public IEnumerable<AssignerRegularity> Regularities {
				get { yield break; }
			}

			public SubHost
				GetSubHostMappedToRegularity(AssignerRegularity regularity) {
				// Any caller that asks for a sub-host gets NotSupportedException, even though no
				// regularities are ever listed.
				throw new NotSupportedException();
			}
			public IEnumerable<int> GetDisplayedRegulars(
				AssignerRegularity regularity) {
				yield break;
			}
		}
	}
}
