/*
 * Holds a MenuContextServerLayout port for a ToolbarAttributeServerLayout. It passes the port's
 * Quote.Index to the base class as an int and exposes the port through SelectCondition.
 */
using System;
using PRIRORA.IODevice;
using MidiIO;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace RouterCard
{

	#region ProjectStreamServerLayout

	internal sealed class ProjectStreamServerLayout : ToolbarAttributeServerLayout
	{
        private readonly MenuContextServerLayout port;

        public ProjectStreamServerLayout(MenuContextServerLayout port, SeverityTraceSource trace)
            : base((int)port.Quote.Index, trace)
        {
            this.port = port;
        }

        public MenuContextServerLayout SelectCondition
        {
            get { return port; }
        }
	}

	#endregion
}
