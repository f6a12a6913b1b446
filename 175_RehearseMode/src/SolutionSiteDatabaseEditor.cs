/*
 * Base for clients that lack rehearsal routing: every rehearsal path, regularity and assigner
 * location member it overrides throws NotSupportedException, so callers must not use them on
 * subclasses.
 */
using System;
using PRIRORA.RehearseMode;
using SolraLor = PRIRORA.SolraLor;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace RehearseMode
{
	internal abstract class SolutionSiteDatabaseEditor : Client
	{
		protected SolutionSiteDatabaseEditor()
		{}

		public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
		{
			get { throw new NotSupportedException(); }
		}

		public override NetworkTypes.AssignerRegularity GetRegularityFromAddress(SolraLor.Address address)
		{
			throw new NotSupportedException();
		}

		public override NetworkTypes.AssignerControlLocation AssignerControlLocation
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override  NetworkTypes.AssignerFunctionLocation AssignerFunctionLocation
		{
			get
			{
				throw new NotSupportedException();
			}
		}

	}
}
