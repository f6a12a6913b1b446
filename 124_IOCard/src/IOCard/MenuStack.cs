/*
 * Gain option for one channel, holding a decibel value and converting it to and from the 14-bit
 * gain half of the channel's memory word. The scale is inverse: the base level from LoadBookmark
 * maps to 0x3FFF, and each further 20 dB divides the word by ten, within a range from the base
 * level to 55 dB above it. DisableToolbar switches the option between active use, where it
 * refreshes the gain through ListActivity, and an inactive state whose enabled flag follows
 * QuoteForm.
 */
using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    public sealed class MenuStack: DeviceLayout
    {
        /// <summary>
        /// Gain uses values in [29, (2^14)-1].
        /// </summary>
        private const ushort MaskServerList = 29;
        private const ushort MaskTeltanex = 0x3FFF;

        public const double activeContainer = 0; // in dB
        public const double timerHandle = 55;
        public const double nextKeywords = 55; // dB

        internal MenuStack(ClientDictionary session)
            : base(session)
        {
            // The limits are method delegates evaluated on each use, so they follow LoadBookmark
            // if the base level changes; the starting value is the lower limit.
            LoadPartition = BatchBuildBookmark();
            this.DeleteNode(LoadPartition.LowerLimit());
        }

        private FunctionOptions BatchBuildBookmark()
        {
            FunctionOptions options = new FunctionOptions();
            options.LowerLimit = ListLine;
            options.UpperLimit = EditDeployment;
            return options;
        }

        internal void DisableToolbar(bool requestType)
        {
            if (requestType)
            {
                this.IsActive = true;
                this.IsEnabled = true;
                // RequestsBlocked is raised only around the ListActivity refresh and lowered
                // afterwards whether the refresh succeeded or not; a failure is only traced.
                this.RequestsBlocked = true;
                if (!this.ListActivity())
                {
                    this.dataMap.TraceEvent(TraceEventType.Error, 0,
                        "{0} failed to refresh gain after mode changed", this);
                }
                this.RequestsBlocked = false;
            }
            else
            {
                this.IsActive = false;
                this.IsEnabled = this.QuoteForm;
            }
        }

        public override bool ClearQueue(double netParameter, out ushort port)
        {
            double base_level;
            base_level = this.LoadBookmark();
            // Worked example with base level 0: 20 dB gives linear 10 and 16383 / 10 = 1638.3,
            // floored to 1638; the 55 dB upper limit gives about 29.1, floored to 29, the lowest
            // allowed word.
            double relative_gain = netParameter - base_level - activeContainer;
            double gainValueInLinear = Math.Pow(10, relative_gain / 20);
            double gainInHardware = MaskTeltanex / gainValueInLinear;
            // Convert.ToUInt16 throws OverflowException above 65535, which a value more than about
            // 12 dB below the base level reaches.
            ushort gainForMemory = Convert.ToUInt16(Math.Floor(gainInHardware));
            port = Utils.DockingPaneConverterPaneSite.LoadMenuItem<ushort>(gainForMemory, MaskServerList, MaskTeltanex);
            if (dataMap.Switch.ShouldTrace(TraceEventType.Verbose))
                dataMap.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} ConvertToHardwareValue({1}dB): returning {2} (OpLvl: {3}dBu)",
                        this, netParameter.ToString("F2"), port, base_level.ToString("F2"));
            return true;
        }

        /// <summary>
        /// Convert gain from Hardware Values to RadioControl Decibel values
        /// </summary>
        public override bool FreeAssembly(ushort hardwareValue, out double netParameter)
        {
            // The word goes through the same bounds call as in ClearQueue and is then converted
            // back: 1638 gives 16383 / 1638 ≈ 10.002, or about 20.00 dB above the base level.
            ushort nrc_hardware_value = Utils.DockingPaneConverterPaneSite.LoadMenuItem<ushort>(hardwareValue, MaskServerList, MaskTeltanex);

            double levelInLinear;
            double levelInDb;
            double base_level;

            levelInLinear = 0x3FFF / Convert.ToDouble(nrc_hardware_value);
            levelInDb = 20 * Math.Log(levelInLinear, 10);
            base_level = this.LoadBookmark();
            netParameter = levelInDb + base_level + activeContainer;
            if (dataMap.Switch.ShouldTrace(TraceEventType.Verbose))
                dataMap.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} ConvertFromHardwareValue({1}): returning {2}dB (OpLvl: {3}dBu, gain: {4}dB)",
                        this, hardwareValue, netParameter.ToString("F2"), base_level.ToString("F2"), levelInDb.ToString("F2"));
            return true;
        }

        public override string Name
        {
            get { return PluginContext.Gain.ToString(); }
        }

        private double ListLine()
        {
            double lowerLimit = LoadBookmark();
            return lowerLimit + activeContainer;
        }

        private double EditDeployment()
        {
            double upperLimit = LoadBookmark();
            return upperLimit + activeContainer + nextKeywords;
        }
    }
}
