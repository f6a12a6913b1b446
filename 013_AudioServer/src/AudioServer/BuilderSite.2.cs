using System;
using PRIRORA.BulkIO;
using PRIRORA.RoutingEngine;

namespace AudioServer
{
	abstract class BuilderSite<TSession> : TemplateOptions<TSession>
		where TSession : DeploymentStreamPaneSite
	{
		protected BuilderSite(OutlineInvoker invoker)
			: base(invoker)
		{
		}

		/// <summary>
		/// Session lookup by style is not supported here, so sessions cannot begin unless a
		/// subclass overrides this.
		/// </summary>
		protected override TSession FindDockingPane(PRIRORA.NetworkTypes.RoutingAssignerArgs.SubjectStyle style)
		{
			throw new NotSupportedException();
		}
	}
}
