using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// Describes the user-controllable sample rate setting.
    /// </summary>
    class DeploymentOptions : ConfigTable<SampleRate>
    {
        /// <param name="name">The name of the setting</param>
        /// <param name="legends">Optional auxiliary strings that describe the colour of a setting; typically its value expressed as a colour name when the setting has a colour value</param>
        /// <param name="initialValue">The initial setting value</param>
        /// <param name="commands">Optional cmd set containing commands to show and set the enumeration setting</param>
        /// <param name="validValues">Explicit list of enumeration values valid for this enumeration.</param>
        public DeploymentOptions(string name,
                               string[] legends,
                               EnumValueEventArgs<SampleRate> initialValue,
                               CmdLevel commands = null,
                               IEnumerable<SampleRate> validValues = null)
            : base(name, legends, initialValue, commands, GenericFunctionStorageClass.Console, validValues)
        {
            // Storage is forced to load before RefreshHardware so the hardware gets the stored
            // sample rate, not only the initial value; other storage kinds skip the load.
            ConsoleStorageGenericStorage storage = GenericStorage as ConsoleStorageGenericStorage;
            if(storage != null)
            {
                storage.ForceLoad();
            }

            RefreshHardware();
        }

        /// <summary>
        /// Event notifying when a new setting value has been applied
        /// </summary>
        public event Action firstData;

        /// <see cref="EnumGenericFunction{T}.NewValueApplied"/>
        protected override void NewValueApplied()
        {
            // The handler is copied first so that a subscriber leaving between the null test and
            // the call cannot cause a null reference.
            Action tmp = firstData;
            if(tmp != null)
            {
                tmp();
            }
        }
    }
}
