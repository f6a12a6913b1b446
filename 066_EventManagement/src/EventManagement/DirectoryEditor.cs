/*
 * Specialises the event manager's assigner function as an event display: the constructor forwards
 * every argument to the base with DisplayAs.EventDisplay, and a static severity trace source named
 * EventDisplay is declared.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using SevRes = PRIRORA.Severity.Resources;

using System;

namespace EventManagement
{
	internal class DirectoryEditor : PRIRORA.EventManagement.EventManagerAssignerFunction
	{
		public DirectoryEditor(String name, AssignerRegularity regularity, Int32 eventRoutingId, Int32 parentRoutingId,
			PRIRORA.EventManagement.EventManager effectsManager)
			: base(name, regularity, eventRoutingId, parentRoutingId, DisplayAs.EventDisplay, effectsManager)
		{
		}

		private static readonly SeverityTraceSource severitySource = new SeverityTraceSource("EventDisplay");
	}
}
