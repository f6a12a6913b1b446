/*
 * Checks an address as a destination domain. It looks the domain up and rejects it when unknown,
 * only warns when it is offline, authenticates the client id against the address, and passes the
 * domain, the granted permission and the count of routes involving it to
 * PluginSettingsBuilderType.SplitReference.
 */
using PRIRORA.RoutingEngine.Validation;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	internal class DomainSettingsBuilderType : DialogEventArgsBuilderType
	{
		public DomainSettingsBuilderType( IRoutingContext parentName, HostID lastSyncObject ) : base( parentName,
																									  lastSyncObject )
		{
		}

		protected override Result AllocateActivatorAndClearCommand( Address parentName )
		{
			var target = CloseWindowAndClearCommand.NetManager.Domains.GetDomain( parentName );

			if (target is null) {
				CloseWindowAndClearCommand.Trace.TraceEvent( TraceEventType.Error, 0, "'{0}' is unknown", parentName );
				return Result.UnknownDestination;
			}

			// An offline domain is logged but not rejected, so the permission check still runs.
			if (target.NetStatus != NetworkStatus.Online) {
				CloseWindowAndClearCommand.Trace.TraceEvent( TraceEventType.Warning, 0, "'{0}' is not online", target );
			}

			var pInfo = CloseWindowAndClearCommand.ClientManager.AuthenticateClientWithRespectToAddress( new Address( ClientId ), parentName );

			if (!pInfo.Result.HasBitFlag( ValidationCodes.Permitted )) {
				return Result.InsufficientDestinationPermission;
			}

			// The route array's length is cast to uint, so a domain with no routes passes 0.
			return PluginSettingsBuilderType.SplitReference( CloseWindowAndClearCommand, target, pInfo.Permission, (uint)pInfo.RoutesInvolvingTarget.Length );
		}
	}
}
