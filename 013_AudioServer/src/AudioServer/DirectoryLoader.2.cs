/*
 * A local-only enum setting, on channel and subchannel 0, whose storage follows the chosen storage
 * class and which has no grouping. When a command level is given, it registers console commands to
 * set the value and to list all values. Each hardware update raises parentTimer and then traces
 * the new value at information level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.AudioServer.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
	/// <summary>
	/// Does general processing to handle enumerated setting functions.
	/// </summary>
	/// <typeparam name="T">The enumerated type for this setting.</typeparam>
	class DirectoryLoader<T> : EnumGenericFunction<T>
		where T : struct
	{
		public event EventHandler parentTimer;
		private void OnSettingChanged()
		{
			EventHandler handler = parentTimer;
			if(handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Static per closed generic type, so each enum type T traces under its own source name.
		/// </summary>
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("EnumSettingsFunction<" + typeof(T) + ">", SourceLevels.Information);

		public DirectoryLoader(string name, string[] legends,
			EnumValueEventArgs<T> defaultValue, CmdLevel cmdLevel = null,
			SettingsStorageClass storageClass = SettingsStorageClass.ShowfileStorage, IEnumerable<T> allowedValues = null)
			: base(defaultValue, allowedValues, false)
		{
			SetFunctions(new EnumGenericAssignerFunction<T>(name, AssignerRegularity.LocalOnly,
				0, 0, legends, this), SettingsFunctionResources.MakeGenericStorage(storageClass, this), new NoGenericGrouping(this));
			// Without a command level no console commands exist; for the name "Mode" the commands
			// would be SETMode and SHowMode.
			if(cmdLevel != null)
			{
				cmdLevel.AddCmd(new Cmd("SET" + name, "Sets the " + name, SetValueCommand,
					new MandatoryArgument("value", "The new value for this setting:\n" + GetValueListText())));

				cmdLevel.AddCmd(new Cmd("SHow" + name, "Shows the " + name, ShowValueCommand));
			}
		}
		protected override void UpdateHardware()
		{
			OnSettingChanged();
			trace.TraceEvent(TraceEventType.Information, 0,
				"Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
		}
		/// <summary>
		/// Builds one indented line per enum member, numeric value first; an enum with A = 0 and B
		/// = 1 yields "  0 = A\n  1 = B\n".
		/// </summary>
		private static string GetValueListText()
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach(T enumValue in Enum.GetValues(typeof(T)))
			{
				stringBuilder.AppendFormat("  {0} = {1}\n", Convert.ToInt32(enumValue), enumValue);
			}
			return stringBuilder.ToString();
		}

		private void SetValueCommand(UserArgumentValues args)
		{
			T enumValue;
			// An argument that doesn't parse as a T leaves the current value unchanged and only
			// prints a message.
			if(args.GetEnumValueForArgument("value", out enumValue))
			{
				SetValue(new EnumValueEventArgs<T>(enumValue), false);
			}
			else
			{
				Console.WriteLine("No valid new value specified for this setting");
			}
		}

		private void ShowValueCommand(UserArgumentValues args)
		{
			// Lists every member and marks the one equal to the current value.
			foreach(T value in Enum.GetValues(typeof(T)).Cast<T>())
			{
				Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(value), value,
					value.Equals(CurrentEnumValue.EnumValue) ? " <-- Current value" : string.Empty);
			}
		}
	 }
}
