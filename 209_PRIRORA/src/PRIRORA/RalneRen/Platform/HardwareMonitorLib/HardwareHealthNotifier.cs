/*
 * Sensor readings pass through an ordered chain of filters, each of which may replace the reading
 * or drop it by returning null. A reading that survives every filter goes to the subclass's
 * Notify, which either raises a status-message event or writes a trace entry chosen by the
 * reading's severity. UpdateVisitor is separate from this path: it refreshes hardware and all
 * nested sub-hardware when a computer is visited.
 */
namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
	using PRIRORA.Severity;
	using OpenHardwareMonitor.Hardware;
	using System;
	using System.Collections.Generic;
	using PRIRORA.NetworkTypes;

	public abstract class HardwareHealthNotifier
	{
		/// <summary>
		/// Filters run in list order, and each one receives the output of the one before it.
		/// </summary>
		readonly List<NotificationFilter> filters;

		protected abstract void Notify(SensorReading sensorReading);

		protected HardwareHealthNotifier(List<NotificationFilter> filters)
		{
			this.filters = filters;
		}

		public void Update(bool frameEnd, SensorReading sensorReading)
		{
			foreach (var filter in filters)
			{
				// The filter's result replaces the reading. The same frameEnd flag is passed
				// unchanged to every filter.
				sensorReading = filter.InputValue(frameEnd, sensorReading);

				// A null result ends the chain, so later filters never see this reading and Notify
				// is not called.
				if (sensorReading == null)
				{
					break;
				}
			}

			if (sensorReading != null)
			{
				Notify(sensorReading);
			}
		}
	}

	/// <summary>
	/// Notify implementations index this table directly, so a severity without an entry throws
	/// KeyNotFoundException.
	/// </summary>
	public class NotificationStrings : Dictionary<NotificationSeverity, string>
	{ }

	public class StatusMessageNotifier : HardwareHealthNotifier
	{
		readonly NotificationStrings messages;

		/// <summary>
		/// When no handler is attached, Perform raises nothing.
		/// </summary>
		public EventHandler<MsgEventArgs> m_messageEventHandler;

		public StatusMessageNotifier(List<NotificationFilter> filters, NotificationStrings messages) : base(filters)
		{
			this.messages = messages;
		}

		void Perform(MsgEventArgs msgEvent) => m_messageEventHandler?.Invoke(this, msgEvent);

		protected override void Notify(SensorReading sensorReading)
		{
			// Any severity not listed below produces no event.
			switch (sensorReading.Severity)
			{
				case NotificationSeverity.Normal:
					Perform(new MsgEventArgs(messages[sensorReading.Severity], MsgAssignerArgs.StatusMessageDuration.MessageForAWhile));
					break;

				case NotificationSeverity.Warning:
					Perform(new WarningMsgEventArgs(messages[sensorReading.Severity], MsgAssignerArgs.StatusMessageDuration.MessageForAWhile));
					break;

				case NotificationSeverity.Error:
					Perform(new ErrorMsgEventArgs(messages[sensorReading.Severity], MsgAssignerArgs.StatusMessageDuration.MessageForAWhile));
					break;
			}
		}
	}

	public class TemperedStatusMessageNotifier : HardwareHealthNotifier
	{
		readonly NotificationStrings messages;

		public EventHandler<MsgEventArgs> m_messageEventHandler;

		public TemperedStatusMessageNotifier(List<NotificationFilter> filters, NotificationStrings messages) : base(filters)
		{
			this.messages = messages;
		}

		void Perform(MsgEventArgs msgEvent) => m_messageEventHandler?.Invoke(this, msgEvent);

		/// <summary>
		/// Each severity is shown one level milder than in StatusMessageNotifier: Normal and
		/// Warning become plain messages, and Error becomes a warning.
		/// </summary>
		protected override void Notify(SensorReading sensorReading)
		{
			switch (sensorReading.Severity)
			{
				case NotificationSeverity.Normal:
					Perform(new MsgEventArgs(messages[sensorReading.Severity], MsgAssignerArgs.StatusMessageDuration.MessageForAWhile));
					break;

				case NotificationSeverity.Warning:
					Perform(new MsgEventArgs(messages[sensorReading.Severity], MsgAssignerArgs.StatusMessageDuration.MessageForAWhile));
					break;

				case NotificationSeverity.Error:
					Perform(new WarningMsgEventArgs(messages[sensorReading.Severity], MsgAssignerArgs.StatusMessageDuration.MessageForAWhile));
					break;
			}
		}
	}

	/// <summary>
	/// Sensor types without an entry fall back to "{0}". For example, a Temperature value of 42.5
	/// formats as "42.50C", using the current culture's decimal separator.
	/// </summary>
	public class SensorValueFormats : Dictionary<SensorType, string>
	{
		string defaultValue = "{0}";

		public SensorValueFormats()
		{
			Add(SensorType.Temperature, "{0:0.00}C");
			Add(SensorType.Fan, "{0:0}RPM");
			Add(SensorType.Voltage, "{0:0.00}V");
			Add(SensorType.Power, "{0:0.00}W");
		}

		public string GetValueOrDefault(SensorType key)
		{
			string valueOrDefault;

			if (!TryGetValue(key, out valueOrDefault))
			{
				return defaultValue;
			}

			return valueOrDefault;
		}
	}

	public class LogHardwareHealthNotifier : HardwareHealthNotifier
	{
		static readonly SeverityTraceSource log = new SeverityTraceSource("LogHardwareHealthNotifier",
			System.Diagnostics.SourceLevels.Information);

		readonly NotificationStrings messages;

		public LogHardwareHealthNotifier(List<NotificationFilter> filters, NotificationStrings messages) : base(filters)
		{
			this.messages = messages;
		}

		protected override void Notify(SensorReading sensorReading)
		{
			var value = sensorReading.Value;
			// A new format table is built on each call.
			var format = new SensorValueFormats().GetValueOrDefault(sensorReading.SensorType);

			switch (sensorReading.Severity)
			{
				case NotificationSeverity.Normal:
					// The message text becomes part of the format string, so any braces in it are
					// read as format items. For example, a message of "Hot" with a Fan value of
					// 1200 gives "Hot: 1200RPM".
					log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						string.Format(messages[sensorReading.Severity] + ": " + format, value));
					break;

				case NotificationSeverity.Warning:
					log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
						string.Format(messages[sensorReading.Severity] + ": " + format, value));
					break;

				case NotificationSeverity.Error:
					log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
						string.Format(messages[sensorReading.Severity] + ": " + format, value));
					break;
			}
		}
	}

	/// <summary>
	/// The visitor only refreshes hardware. Sensors and parameters are visited but left unchanged.
	/// </summary>
	public class UpdateVisitor : IVisitor
	{
		public void VisitComputer(IComputer computer)
		{
			computer.Traverse(this);
		}

		public void VisitHardware(IHardware hardware)
		{
			// The parent is refreshed before its sub-hardware is visited, so each child is updated
			// after its parent.
			hardware.Update();

			foreach (IHardware subHardware in hardware.SubHardware)
			{
				subHardware.Accept(this);
			}
		}

		public void VisitSensor(ISensor sensor) { }

		public void VisitParameter(IParameter parameter) { }
	}
}
