using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
	/// <summary>
	/// A rehearsal paths specifier that provides no regularities and no displayed regulars.
	/// </summary>
	internal abstract class NullRehearsalPathsSpecifier : ISpecifiesRehearsalPaths
	{
		protected NullRehearsalPathsSpecifier()
		{
		}

		#region SpecifiesRehearsalPaths

		public abstract event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

		/// <summary>
		/// The info path "groups".
		/// </summary>
		public IEnumerable<AssignerRegularity> Regularities
		{
			// Empty, so a client using this specifier configures no paths and
			// GetSubHostMappedToRegularity is never reached through the assignment loop.
			get { yield break; }
		}

		public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
		{
			// Throws because no regularities exist to map.
			throw new NotSupportedException();
		}

		public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
		{
			yield break;
		}

		#endregion SpecifiesRehearsalPaths
	}
}
