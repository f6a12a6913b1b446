/*
 * Two ServerSetSymbolSite subclasses give the base class side-specific results. The
 * destination-side site reports destination failure codes and hands its check to
 * DiskScopeSymbolSite.TogglePlugin. The source-side site reports source failure codes and returns
 * Ok.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Options;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine
{
    internal class ProjectTreeSymbolSite : ServerSetSymbolSite
	{
		public ProjectTreeSymbolSite(Router activeSession, HostID parentLock) : base(activeSession, parentLock)
		{
		}

		/// <summary>
		/// These are destination-side codes, matching the Source codes that OutlineEditorSymbolSite
		/// returns below.
		/// </summary>
		protected override Result CloseIconAndSaveStream
		{
			get
			{
				return Result.UnknownDestination;
			}
		}

		protected override Result ReplaceStubAndSaveStream
		{
			get
			{
				return Result.InsufficientDestinationPermission;
			}
		}

		protected override Result JoinToolboxAndSaveStream(Domain activeSession, ClientValidator parentLock)
		{
			// Passes the shared Router, the validator's permission and the number of routes
			// involving the target, cast to uint.
			return DiskScopeSymbolSite.TogglePlugin(Router, activeSession, parentLock.Permission, (uint)parentLock.RoutesInvolvingTarget.Length);
		}
	}
	internal class OutlineEditorSymbolSite : ServerSetSymbolSite
	{
		public OutlineEditorSymbolSite(Router activeSession, HostID parentLock) : base(activeSession, parentLock)
		{
		}

		protected override Result CloseIconAndSaveStream
		{
			get
			{
				return Result.UnknownSource;
			}
		}

		protected override Result ReplaceStubAndSaveStream
		{
			get
			{
				return Result.InsufficientSourcePermission;
			}
		}

		protected override Result JoinToolboxAndSaveStream(Domain activeSession, ClientValidator parentLock)
		{
			if (parentLock.RoutesInvolvingTarget.Length != 0)
			{
				_ = parentLock.Result.HasBitFlag(ValidationCodes.Exclusive);
			}
			// Returns Ok whatever the validator's routes or result flags hold, so this override
			// never produces a failure result.
			return Result.Ok;
		}
	}
}
