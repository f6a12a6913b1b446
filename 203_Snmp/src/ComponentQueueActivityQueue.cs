/*
 * Formats each handled SNMP request as one space-separated line of ten fields and writes it to the
 * supplied trace source at Verbose level. The pipeline calls Log. BuildAssistant assembles the
 * fields, and FreeCondition flattens the request's variable OIDs into one field.
 */
using System.Collections.Generic;
using System.Text;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.Severity;
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// Class for logging requests to TRACE
    /// </summary>
    internal class ComponentQueueActivityQueue : ILogger
    {
        private readonly SeverityTraceSource queryHeader;
        /// <summary>
        /// Placeholder written for any field with no value: an unknown PDU type, an empty variable
        /// list, a non-V3 request with no user name, or a request that has no response yet.
        /// </summary>
        private const string currentKeywords = "-";

        internal ComponentQueueActivityQueue(SeverityTraceSource queryHeader)
        {
            this.queryHeader = queryHeader;
        }

        /// <summary>
        /// Writes incoming requests in a custom structured manner to Trace.
        /// </summary>
        public void Log(ISnmpContext context)
        {
            // Checking the switch first skips building the whole string when Verbose tracing is
            // off.
            if (queryHeader.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
            {
                queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                            0, BuildAssistant(context));
            }
        }

        /// <summary>
        /// Field order: UTC timestamp, local endpoint address, PDU type, OIDs, local port, V3 user
        /// name, sender address, response error code, version, and milliseconds elapsed since the
        /// context was created.
        /// </summary>
        static string BuildAssistant(ISnmpContext queryHeader)
        {
            return string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
                DateTime.UtcNow,
                queryHeader.Binding.Endpoint.Address,
                queryHeader.Request.TypeCode() == SnmpType.Unknown ? currentKeywords : queryHeader.Request.TypeCode().ToString(),
                FreeCondition(queryHeader.Request.Pdu().Variables),
                queryHeader.Binding.Endpoint.Port,
                queryHeader.Request.Version == VersionCode.V3 ? queryHeader.Request.Parameters.UserName.ToString() : currentKeywords,
                queryHeader.Sender.Address,
                queryHeader.Response == null ? currentKeywords : queryHeader.Response.Pdu().ErrorStatus.ToErrorCode().ToString(),
                queryHeader.Request.Version,
                (DateTime.Now-queryHeader.CreatedTime).TotalMilliseconds);
        }

        /// <summary>
        /// Joins the variable OIDs with semicolons; for example, two variables give
        /// 1.3.6.1.2.1.1.1.0;1.3.6.1.2.1.1.5.0, and an empty list gives the placeholder.
        /// </summary>
        static string FreeCondition(ICollection<Variable> queryHeader)
        {
            if (queryHeader.Count == 0)
            {
                return currentKeywords;
            }

            var buffer = new StringBuilder();
            foreach (var v in queryHeader)
            {
                buffer.AppendFormat("{0};", v.Id);
            }

            // Removes the trailing semicolon left by the last loop pass.
            if (buffer.Length > 0)
            {
                buffer.Length--;
            }

            return buffer.ToString();
        }
    }
}
