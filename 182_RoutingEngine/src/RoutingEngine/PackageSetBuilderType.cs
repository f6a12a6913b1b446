/*
 * Checks an address as a source domain with the same lookup, offline warning and client
 * authentication as the destination builder. Failures are reported as source errors, and once the
 * Permitted flag is set it returns Ok itself instead of delegating further.
 */
using System.Diagnostics;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using NetworkStatus = PRIRORA.SolraLor.NetworkStatus;

namespace PRIRORA.RoutingEngine
{
	internal class PackageSetBuilderType : DialogEventArgsBuilderType
	{
		public PackageSetBuilderType( IRoutingContext parentName, PRIRORA.SolraLor.HostID lastSyncObject ) : base( parentName, lastSyncObject )
		{
		}

		protected override Result AllocateActivatorAndClearCommand( PRIRORA.SolraLor.Address parentName )
		{
			var target = CloseWindowAndClearCommand.NetManager.Domains.GetDomain( parentName );
			if (target is null) {
				CloseWindowAndClearCommand.Trace.TraceEvent( TraceEventType.Error, 0, "'{0}' is unknown", parentName );
				return Result.UnknownSource;
			}

			// Offline status only produces a warning, and a permitted source is still accepted.
			if (target.NetStatus != NetworkStatus.Online) {
				CloseWindowAndClearCommand.Trace.TraceEvent( TraceEventType.Warning, 0, "'{0}' is not online", target );
			}

			var pInfo = CloseWindowAndClearCommand.ClientManager.AuthenticateClientWithRespectToAddress( new PRIRORA.SolraLor.Address( ClientId ), parentName );

			// Permission is a single bit test, so other flags set alongside Permitted do not
			// change the outcome.
			if (!pInfo.Result.HasBitFlag( ValidationCodes.Permitted )) {
				return Result.InsufficientSourcePermission;
			}

			if ((pInfo.RoutesInvolvingTarget.Length > 0) && pInfo.Result.HasBitFlag( ValidationCodes.Exclusive )) {

			}

			return Result.Ok;
		}
	}
}
