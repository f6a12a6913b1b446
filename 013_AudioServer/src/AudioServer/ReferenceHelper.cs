/*
 * Text function for the system time zone, whose default comes from the caller and whose value is
 * held in console storage. Requests are checked against the time manager first. When a value is
 * applied, the change is skipped if it matches the current zone's display name, and a warning is
 * logged if the manager reports failure.
 */
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.SystemTime;
using PRIRORA.Severity;

namespace AudioServer
{
	// Sets the system time zone.
	internal class ReferenceHelper : TextGenericFunction
	{
		/// <summary>
		/// The source's level is Warning, so the information messages below are dropped unless that
		/// level is lowered.
		/// </summary>
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("UpdateSystemTimeZoneFunction", SourceLevels.Warning);
		private static readonly string[] legends = { "TZ", "Set System TimeZone" };

		public ReferenceHelper(FunctionId functionId, TextValueEventArgs defaultValue) : base(defaultValue, false)
		{
			SetFunctions(new TextGenericAssignerFunction(functionId, legends, this),
				new ConsoleStorageGenericStorage(this),
				new NoGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			Trace.TraceInformation($"Attempting to update the system time zone to - {CurrentTextValue.TxtValue}");

			// Don't bother if it's what's already there.
			if (TimeZoneInfo.Local.DisplayName.Equals(CurrentTextValue.TxtValue))
			{
				Trace.TraceInformation($"TimeZone {CurrentTextValue.TxtValue} is already set");
				return;
			}

			if (!SystemTimeManager.TheInstance.SetSystemTimeZone(CurrentTextValue.TxtValue))
			{
				Trace.TraceEvent(TraceEventType.Warning, 0, $"Failed to update system time zone to {CurrentTextValue.TxtValue}.");
			}
		}

		protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
		{
			// A request that is not text is validated as an empty string.
			string timeZone = string.Empty;
			TextValueEventArgs newTimeZone = requestedVal as TextValueEventArgs;
			if (null != newTimeZone)
			{
				timeZone = newTimeZone.TxtValue;
			}
			string validTimeZone;
			if (!SystemTimeManager.TheInstance.ValidateRequestedTimeZone(timeZone, out validTimeZone))
			{
				// A rejected name resets to InitValue, not to the current value.
				return InitValue;
			}

			return requestedVal;
		}
	}
}
