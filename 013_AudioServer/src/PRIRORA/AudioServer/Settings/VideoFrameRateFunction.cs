namespace PRIRORA.AudioServer.Settings
{
    using System;

    using AssignerLib;

    using NetworkTypes;
    using NetworkTypes.TimecodeLib;

    /// <summary>This type defines a function for the video frame rate.</summary>
    public class VideoFrameRateFunction : AssignerFunction
    {
        /// <summary>The clock.</summary>
        private readonly global::AudioServer.ServerList clock;

        /// <summary>The format.</summary>
        private readonly global::AudioServer.DatabaseType format;

        /// <summary>The frame rate setting.</summary>
        private readonly global::AudioServer.MenuItemAttribute<eFrameRate> outputType;

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoFrameRateFunction"/> class.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="legends">The names of the legends.</param>
        /// <param name="clock">The clock.</param>
        /// <param name="format">The video format.</param>
        /// <param name="outputType">The frame rate setting used when the clock gives none.</param>
        /// <remarks>
        ///     Create new instances of all assignable functions with the <see cref="AssignerFunction(string, 
        ///     AssignerRegularity, int, int, DisplayAs, ValueEventArgs, InputValidity, OutputValidity, DisplayUnits,
        ///     LedColourType, bool)" /> constructor.
        /// </remarks>
        internal VideoFrameRateFunction(string name, string[] legends, global::AudioServer.ServerList clock, global::AudioServer.DatabaseType format, global::AudioServer.MenuItemAttribute<eFrameRate> outputType)
            : base(name, AssignerRegularity.Input, 0, 0, DisplayAs.Dropdown, null, InputValidity.AlwaysValid, OutputValidity.InputValueValid, DisplayUnits.None, LedColourType.Green, true)
        {
            // Display-only function; Input ignores incoming values and the shown value always
            // comes from the clock or the frame rate setting.
            this.AddLegends(legends);

            this.clock = clock;
            this.format = format;
            this.outputType = outputType;

            this.clock.EnumValueChanged += this.HandleClockChange;

            // The video format is optional; with none, HardwareVideo gives no frame rate and the
            // frame rate setting is used.
            if (this.format != null)
            {
                this.format.EnumValueChanged += this.HardwareVideoFormatChanged;
            }

            this.outputType.EnumValueChanged += this.HandleOutputTypeChange;

            this.SetDisplayInvalidValueFromClock();
        }

        /// <summary>Inputs control data values to this function.</summary>
        /// <param name="e">The incoming data.</param>
        /// <remarks>
        ///     Automatically decodes control data value for this function's mapped control surface control and calls the appropriate functions to
        ///     trigger the corresponding external actions. Only applicable to enabled functions that require input control data (i.e.
        ///     Controls for this function exist).
        /// </remarks>
        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>The get frame rates.</summary>
        /// <param name="syncSource">The clock source.</param>
        /// <param name="maybeVideoFormat">The video format.</param>
        /// <returns>The frame rates for the clock source.</returns>
        private eFrameRate? GetFrameRate(SyncSource syncSource, VideoFormat? maybeVideoFormat)
        {
            // Video and InputCommon imply fixed rates; any other source, or HardwareVideo without
            // a format, gives null.
            switch (syncSource)
            {
                case SyncSource.Video:
                    return eFrameRate.FrameRate2997NonDrop;
                case SyncSource.InputCommon:
                    return eFrameRate.FrameRate24;
                case SyncSource.HardwareVideo:
                    if (maybeVideoFormat.HasValue)
                    {
                        return VideoFormatHelper.GetFrameRate(maybeVideoFormat.Value);
                    }

                    break;
            }

            return null;
        }

        /// <summary>Sets the display invalid value from the clock.</summary>
        private void SetDisplayInvalidValueFromClock()
        {
            var syncSource = this.clock.CurrentEnumValue.EnumValue;

            VideoFormat? videoFormat = null;
            if (this.format != null)
            {
                videoFormat = this.format.CurrentEnumValue.EnumValue;
            }

            var frameRate = this.GetFrameRate(syncSource, videoFormat);

            // When the clock sets the frame rate, the frame rate setting is made invalid so it
            // can't be edited while it has no effect.
            var isFromClock = frameRate.HasValue;
            if (!isFromClock)
            {
                // Falls back to the user's frame rate setting, so frameRate always has a value
                // when it is used below.
                frameRate = this.outputType.CurrentEnumValue.EnumValue;
            }

            this.SendToDisplays(new EnumValueEventArgs<eFrameRate>(frameRate.Value));
            this.outputType.GenericAssignerFunction.SetValidity(!isFromClock);
        }

        /// <summary>The clock has changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void HandleClockChange(object sender, EventArgs e)
        {
            this.SetDisplayInvalidValueFromClock();
        }

        /// <summary>The video format has changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void HardwareVideoFormatChanged(object sender, EventArgs e)
        {
            this.SetDisplayInvalidValueFromClock();
        }

        /// <summary>The frame rate setting has changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void HandleOutputTypeChange(object sender, EventArgs e)
        {
            this.SetDisplayInvalidValueFromClock();
        }
    }
}
