using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// This class is for the Switches that choose a settings / output method.
	/// </summary>
	/// <typeparam name="T">Options type</typeparam>
	internal class EmulatorFactory<T>: EnumGenericFunction<T> where T : struct
	{
        /// <summary>
        /// Constructor.
        /// Only for options
        /// </summary>
        /// <param name="name">Function name</param>
        /// <param name="legends">Legends</param>
        /// <param name="valueChanged">Initial value</param>
        /// <param name="optionsCollection">Options</param>
        /// <param name="storeWith">Flags for storage</param>
        /// <param name="include">Values to include</param>
        public EmulatorFactory(string name, string[] legends, EnumValueEventArgs<T> valueChanged, CmdLevel optionsCollection = null, SettingsStorageClass storeWith = SettingsStorageClass.ShowfileStorage, IEnumerable<T> include = null)
			:base(valueChanged, include, false)
		{
			// The assigner is always registered with channel 0 and index 0, so this switch is not
			// tied to a particular channel.
			SetFunctions(new EnumGenericAssignerFunction<T>(name, AssignerRegularity.Regular, 0, 0, legends, this, DisplayAs.Legends),
                                            SettingsFunctionResources.MakeGenericStorage(storeWith, this),
			                                new NoGenericGrouping(this));

		    // Without a command level, the switch is still stored and assignable but cannot be
		    // reached from the text console.
		    if (optionsCollection != null)
		    {
                // The SET help text lists every value of T, including any that the include filter
                // leaves out.
                optionsCollection.AddCmd(new Cmd("SET" + name, "Sets the " + name, SetCommand, new MandatoryArgument("value", "The new value for this setting:\n" + ListValues())));
                optionsCollection.AddCmd(new Cmd("SHow" + name, "Shows the " + name, ShowCommand));
		    }

        }

        /// <summary>
        /// One trace source is created per closed type T, so each enum type logs under its own
        /// name.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EnumSettingsFunction<" + typeof(T) + ">", System.Diagnostics.SourceLevels.Information);

		#region Events

		/// <summary>
		/// Inform the hardware that a value has changed.
		/// </summary>
		public event EventHandler currentLock;
        /// <summary>
        /// Inform the hardware that a value has changed.
        /// </summary>
        private void RaiseValueChanged()
        {
            // The handler is copied first so that a subscriber removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            var handler = currentLock;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
		#endregion

		#region Other overridden methods

		///<summary>
		/// No actual hardware here.  However, update statics here insteadof in NewValue so that snapshot recall can store and recall statics.
		///</summary>
		protected override void UpdateHardware()
		{
            // Subscribers are notified before the change is traced.
            RaiseValueChanged();
			trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
		}

		#endregion



		#region Cmd Interp Builder

		// List all of the possible key values ([token] = [value]) in a legible way
		private static string ListValues()
		{
			StringBuilder builder = new StringBuilder();
			foreach (T enumValue in Enum.GetValues(typeof(T)))
				builder.AppendFormat("  {0} = {1}\n", Convert.ToInt32(enumValue), enumValue);

			return builder.ToString();
		}

		// "Set" command has been called
		private void SetCommand(UserArgumentValues userArguments)
		{
			T newValue;
			// If the argument does not parse as a T, only a console message is written and the
			// current value stays as it was.
			if (userArguments.GetEnumValueForArgument("value", out newValue))
				SetValue(new EnumValueEventArgs<T>(newValue), false);
			else
				Console.WriteLine("No valid new value specified for this setting");
		}

        // "Show" command has been called
        private void ShowCommand(UserArgumentValues userArguments)
		{
			// Every value of T is listed, and the current one is marked by comparing it with
			// CurrentEnumValue.
			foreach (T enumValue in Enum.GetValues(typeof(T)).Cast<T>())
				Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(enumValue), enumValue, 
					enumValue.Equals(CurrentEnumValue.EnumValue) ? " <-- Current value" : string.Empty);
		}

		#endregion
	}
}
