using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// Settings function for the video format used as a clock reference.
    /// </summary>
    sealed class ToolboxList : ConfigTable<VideoFormat>
    {
        /// <summary>
        /// Clock level whose selection this video format reference drives.
        /// </summary>
        private readonly ClockLevel clockLevel;

        /// <param name="name">The setting name</param>
        /// <param name="legends">Optional auxiliary strings describing the colour of the setting; typically the setting value expressed as a colour name when it has a colour value</param>
        /// <param name="initialValue">The initial setting value</param>
        /// <param name="clockLevel">The clock level the video format is selected for</param>
        /// <param name="commands">Cmd set containing commands to show and set the setting</param>
        /// <param name="validValues">Explicit list of enumeration values valid for this enumeration.</param>
        public ToolboxList(string name,
                               string[] legends,
                               EnumValueEventArgs<VideoFormat> initialValue,
                               ClockLevel clockLevel,
                               CmdLevel commands,
                               IEnumerable<VideoFormat> validValues = null)
            : base(name, legends, initialValue, commands,
                   GenericFunctionStorageClass.Console, validValues)
        {
            this.clockLevel = clockLevel;
        }

        /// <see cref="ConfigTable{T}.UpdateHardware"/>
        protected override void UpdateHardware()
        {
            // The enum value goes through its integer form as the audio select, so the VideoFormat
            // numbering must match what the clock control expects.
            DspEngine.AddCommand.ClockControl.
                SetClockSelect(
                    clockLevel,
                    audioSelect: ((EnumValueEventArgs)CurrentEnumValue).EnumValueAsInt);
            
            // The base update raises the change event and writes the trace, so it must keep
            // running after the hardware is set.
            base.UpdateHardware();
        }
    }
}
