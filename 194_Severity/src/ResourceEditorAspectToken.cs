/*
 * A console listener that writes each trace event as one pipe-separated line of local time, event
 * type, source and message, and flushes after each event.
 */
using System;
using System.Diagnostics;

using PRIRORA.UtilsLib;

namespace PRIRORA.Severity
{

    class ResourceEditorAspectToken : ConsoleTraceListener
    {
        public ResourceEditorAspectToken()
            : base()
        {

        }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Id 0 drops the id column and gives four fields; any other id is written between
            // source and message.
            if (id == 0)
            {
                WriteLine(string.Format("{0} | {1} | {2} | {3}",

                    GroupAttributeAspectToken.DeployCommand(eventCache.DateTime.ToLocalTime()),

                    eventType,
                    source,
                    message));
            }
            else
            {
                WriteLine(string.Format("{0} | {1} | {2} | {3} | {4}",
                    
                    GroupAttributeAspectToken.DeployCommand(eventCache.DateTime.ToLocalTime()),

                    eventType,
                    source,
                    id,
                    message));
            }
            Flush();
        }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // With arguments the format is expanded first; with null args the format text is
            // written unchanged, so braces in it are not interpreted.
            if (args != null)
            {
                TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
                return;
            }
            TraceEvent(eventCache, source, eventType, id, format);
        }
    }

}
