/*
 * Adapts SNMP pipeline logging to a SeverityTraceSource, writing one verbose line for each handled
 * request context.
 */
using PRIRORA.Severity;
using System;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Pipeline;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.Snmp
{
	internal class SnmpTraceLogger : Lextm.SharpSnmpLib.Pipeline.ILogger
	{
		internal SnmpTraceLogger(SeverityTraceSource traceSource)
		{
			this.traceSource = traceSource;
		}

		public void Log(ISnmpContext context)
		{
			// Checking the switch first means the entry is never formatted when verbose tracing is
			// off.
			if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
				traceSource.TraceEvent(TraceEventType.Verbose, 0, FormatEntry(context));
		}

		private static string FormatEntry(ISnmpContext context)
		{
			// The fields, separated by spaces, are: UTC time, binding address, request type,
			// variable ids, binding port, v3 user name, sender address, response error code,
			// version, and milliseconds since the context was created. Any field that is
			// unavailable prints as -.
			return string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
							DateTime.UtcNow,
							context.Binding.Endpoint.Address,
							context.Request.TypeCode() == SnmpType.Unknown
								? NoValue
								: context.Request.TypeCode().ToString(),
							FormatVariables(context.Request.Pdu().Variables),
							context.Binding.Endpoint.Port,
							context.Request.Version == VersionCode.V3
								? context.Request.Parameters.UserName.ToString()
								: NoValue,
							context.Sender.Address,
							context.Response == null
								? NoValue
								: context.Response.Pdu().ErrorStatus.ToErrorCode().ToString(),
							context.Request.Version,
							DateTime.Now.Subtract(context.CreatedTime).TotalMilliseconds);
		}

		private static string FormatVariables(ICollection<Variable> variables)
		{
			// An empty list prints -. Otherwise the ids are joined by semicolons and the trailing
			// one is trimmed, so two ids give 1.3.6.1.2.1.1.1.0;1.3.6.1.2.1.1.5.0.
			if (variables.Count == 0)
				return NoValue;
			var stringBuilder = new StringBuilder();
			foreach (var variable in variables)
				stringBuilder.AppendFormat("{0};", variable.Id);
			if (stringBuilder.Length > 0)
				stringBuilder.Length--;
			return stringBuilder.ToString();
		}

		private readonly SeverityTraceSource traceSource;
		private const string NoValue = "-";
	}
}
