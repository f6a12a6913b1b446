using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.CmdInterp;

namespace AudioServer
{
	internal class ActionTable<TValue> : GenericFunction.NetworkInvoker<TValue>
		where TValue : struct
	{
		public ActionTable(string name, string[] valueNames, EnumValueEventArgs<TValue> defaultValue,
								AddinType commandInterpreter = null, DriveFactory driveFactory =
									                                                DriveFactory.
									                                                childHandler)
			: base(defaultValue)
		{
			// These settings are always permanent with card and port zero, so they are not tied to
			// a physical port.
			UnregisterTextFile(new EmulatorConverter<TValue>(name, AssignerRegularity.Permanent, 0, 0, valueNames, this, DisplayAs.DeviceSetting),
								PackageOptions.RebuildNode(driveFactory, this, GenericStorageProjectItemType.Default),
								new XmlFileSet(this));

			if (commandInterpreter != null)
			{
				var interpreter = commandInterpreter;
				// A name of "Gain" produces the command "SETGain" with the description "Sets the
				// Gain".
				string commandName = string.Concat("SET", name);
				string description = string.Concat("Sets the ", name);
				var handler = new ComponentFactory(OnSetCommand);
				RegistryProvider[] parameters = new RegistryProvider[1];
				parameters[0] =
					new MenuItemResolver("value", string.Concat("The new value for this setting:\n", DescribeValues()), new object[0]);
				interpreter.ToggleConnection(new Symbol(commandName, description, handler, parameters));
			}
		}

		protected override void UpdateHardware()
		{
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
				"Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CloneMemory.EnumValue);
		}

		private static string DescribeValues()
		{
			var sb = new StringBuilder();
			// Lists each enum member as its integer and its name, one per line, as in "  0 = Off".
			foreach (TValue value in Enum.GetValues(typeof(TValue)))
			{
				sb.AppendFormat("  {0} = {1}\n", Convert.ToInt32(value), value);
			}

			return sb.ToString();
		}

		private void OnSetCommand(PRIRORA.CmdInterp.StreamStream command)
		{
			TValue value;
			// The value is applied only when it parses; otherwise the setting is left as it was
			// and a message is printed.
			if (command.AttachContext("value", out value))
			{
				ExitStream(new EnumValueEventArgs<TValue>(value), false);
				return;
			}

			Console.WriteLine("No valid new value specified for this setting");
		}
	}
}
