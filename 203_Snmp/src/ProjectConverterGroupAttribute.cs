using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// Trace the SNMP requests that come in over the wire.
    /// Based on the GNU suggested common log format.
    /// </summary>
    internal class ProjectConverterGroupAttribute : Lextm.SharpSnmpLib.Pipeline.ILogger
    {
        private readonly SeverityTraceSource traceSource;
        private const string EmptyField = "-";

        internal ProjectConverterGroupAttribute(SeverityTraceSource traceSource)
        {
            this.traceSource = traceSource;
        }

        /// <summary>
        /// Logs a snmp context in the format suggested by GNU, with the additional request and response time, and full API called.
        /// </summary>
        /// <param name="context">The context to transform into a log string.</param>
        public void Log(ISnmpContext context)
        {
            // Skips formatting when verbose tracing is off, so every request does not pay for the
            // string building.
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, FormatContext(context));
            }
        }

        /// <summary>
        /// Fields are space separated in a fixed order, with "-" for a missing message type,
        /// variable list or response. Time {0} is UTC, but {9} measures against local time.
        /// </summary>
        private static string FormatContext(ISnmpContext context)
        {
            return string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
                                 DateTime.UtcNow,                                   // {0} Current UTC time
                                 context.Binding.Endpoint.Address,                 // {1} Which device sent the message to the server
                                 context.Request.TypeCode() == SnmpType.Unknown ? EmptyField : context.Request.TypeCode().ToString(),  // {2} The message type GET/SET etc.
                                 FormatVariableIds(context.Request.Pdu().Variables),        // {3} Ids of message contents
                                 context.Binding.Endpoint.Port,                    // {4} Port device is connecting from
                                 context.Request.Version == VersionCode.V3 ? context.Request.Parameters.UserName.ToString() : EmptyField,  // {5} v3 user, or "-" so no community is written
                                 context.Sender.Address,                           // {6} Ip of server
                                 context.Response == null ? EmptyField : context.Response.Pdu().ErrorStatus.ToErrorCode().ToString(),  // {7} Response error code, or "-" if there is no response
                                 context.Request.Version,                          // {8} Version of the snmp request
                                 (DateTime.Now.Subtract(context.CreatedTime)).TotalMilliseconds);  // {9} Total ms the response took.
        }

        /// <summary>
        /// Extract the Ids of the variables in the message
        /// </summary>
        /// <param name="variables">The variables of the message.</param>
        /// <returns>The Ids separated by ";", or "-" if there are none.</returns>
        private static string FormatVariableIds(ICollection<Variable> variables)
        {
            // A request with no variables logs "-" so the field count stays the same on every
            // line.
            if (variables.Count == 0)
            {
                return EmptyField;
            }

            StringBuilder projectConfigurationFile = new StringBuilder();
            foreach (Variable variable in variables)
            {
                // Two variables give "1.3.6.1.2.1.1.1.0;1.3.6.1.2.1.1.3.0" once the trailing
                // separator is cut.
                projectConfigurationFile.AppendFormat("{0};", variable.Id);
            }
            if (projectConfigurationFile.Length > 0)
            {
                // remove last ";"
                projectConfigurationFile.Length--;
            }

            return projectConfigurationFile.ToString();
        }
    }
}
