/*
 * Implements the pipeline library's ILogger by writing one verbose trace line for each SNMP
 * request, to the trace source the caller supplies. Each line gives the time, binding address,
 * request type, requested OIDs, binding port, v3 user name, sender address, response error code,
 * version and elapsed milliseconds. Any field that does not apply is written as "-".
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace PRIRORA.Snmp
{
    class SelectionContextSymbolSite : ILogger
    {
        private readonly SeverityTraceSource trace;
        private const string NotAvailable = "-";

        internal SelectionContextSymbolSite(SeverityTraceSource trace)
        {
            this.trace = trace;
        }

        public void Log(ISnmpContext context)
        {
            // The switch is checked first so the formatted string is built only when verbose
            // tracing is on.
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, FormatContext(context));
            }
        }

        private static string FormatContext(ISnmpContext context)
        {
            // The fields are not grouped by kind: {4} is the binding port, which comes after the
            // variable list and away from the address in {1}. The user name appears only for v3
            // requests, and the error code only when a response exists.
            return string.Format(
                "{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
                DateTime.UtcNow,
                context.Binding.Endpoint.Address,
                context.Request.TypeCode() == SnmpType.Unknown ? NotAvailable : context.Request.TypeCode().ToString(),
                FormatVariables(context.Request.Pdu().Variables),
                context.Binding.Endpoint.Port,
                context.Request.Version == VersionCode.V3 ? context.Request.Parameters.UserName.ToString() : NotAvailable,
                context.Sender.Address,
                context.Response == null ? NotAvailable : context.Response.Pdu().ErrorStatus.ToErrorCode().ToString(),
                context.Request.Version,
                DateTime.Now.Subtract(context.CreatedTime).TotalMilliseconds);
        }

        /// <summary>
        /// Joins the variables' OIDs with semicolons, so two variables give "id1;id2". An empty
        /// list gives "-".
        /// </summary>
        private static string FormatVariables(ICollection<Variable> list)
        {
            if (list.Count == 0)
            {
                return NotAvailable;
            }

            StringBuilder sb = new StringBuilder();
            foreach (Variable entry in list)
            {
                sb.AppendFormat("{0};", entry.Id);
            }

            if (sb.Length > 0)
            {
                // Removes the trailing semicolon that the loop leaves after the last OID.
                sb.Length--;
            }

            return sb.ToString();
        }
    }
}
