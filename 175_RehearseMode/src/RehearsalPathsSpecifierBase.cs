/*
 * Base specifier whose regularity and regular sequences are always empty and whose sub-host lookup
 * always throws NotSupportedException; derived classes supply only the DisplayedRegularsChanged
 * event.
 */
namespace RehearseMode
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RehearseMode;

	abstract class RehearsalPathsSpecifierBase : ISpecifiesRehearsalPaths
	{
		public IEnumerable<AssignerRegularity> Regularities
		{
			get
			{
				yield break;
			}
		}

		protected RehearsalPathsSpecifierBase()
		{
		}
		
		public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
		{
			throw new NotSupportedException();
		}
		
		public abstract event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;
	
		public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
		{
			yield break;
		}
	}
}
