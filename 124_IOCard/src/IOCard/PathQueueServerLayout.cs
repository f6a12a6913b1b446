/*
 * Converts a gain in dB to and from a hardware word and exposes the limits for that gain.
 * TestVector subtracts DisableTextFile() from the dB value and divides 16383 by
 * 10^(difference/20). It floors the quotient and passes it through
 * AspectStreamServerLayout.EnablePane with the constants 29 and 16383. AttachPane reverses the
 * steps. UnregisterNetwork switches the parameter on or off and re-sends the value when switched
 * on.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    public sealed class PathQueueServerLayout : XmlFileServiceServerLayout
    {
        #region Constants
        private const ushort activeHandler = 29;
        private const ushort currentWindow = 16383;
        public const double fontList = 0.0;
        public const double nextCancel = 55.0;
        public const double userDataCache = 55.0;
        #endregion

        internal PathQueueServerLayout(AssistantDesignerServerLayout nextPropStore)
            : base(nextPropStore)
        {
            // The limits are delegates, so they follow DisableTextFile() whenever they are read;
            // the initial value is the lower limit at construction time.
            PrintTeltanex = NavigateToolbar();
            GenerateReference(PrintTeltanex.LowerLimit());
        }

        private TemplateStreamServerLayout NavigateToolbar()
        {
            return new TemplateStreamServerLayout
                     {
                        LowerLimit = (DetachTeltanex),
                        UpperLimit = (DisconnectIcon)
                     };
        }

        /// <summary>
        /// When switching on, requests are blocked while IncreaseStore re-sends the current gain,
        /// and a failure is only traced. When switching off, IsEnabled follows LoadClient.
        /// </summary>
        internal void UnregisterNetwork(bool nextPropStore)
        {
            if (nextPropStore)
            {
                IsActive = true;
                IsEnabled = true;
                RequestsBlocked = true;
                if (!IncreaseStore())
                {
                    syncObjectList.TraceEvent(TraceEventType.Error, 0, "{0} failed to refresh gain after mode changed", this);
                }
                RequestsBlocked = false;
            }
            else
            {
                IsActive = false;
                IsEnabled = LoadClient;
            }
        }

        /// <summary>
        /// Example with DisableTextFile() = 0: 20 dB gives 16383 / 10 = 1638.3, floored to 1638; 0
        /// dB gives 16383. Convert.ToUInt16 throws OverflowException when the quotient exceeds
        /// 65535, which happens once the input is more than about 12 dB below DisableTextFile().
        /// </summary>
        public override bool TestVector(double nextPropStore, out ushort syncObjectCache)
        {
            double attenuation = DisableTextFile();
            double dstPos = nextPropStore - attenuation - fontList;
            double attenuateNormal = Math.Pow(10, dstPos / 20);
            double valRange = currentWindow / attenuateNormal;
            ushort val_hres = Convert.ToUInt16(Math.Floor(valRange));
            syncObjectCache = AspectStreamServerLayout.EnablePane(val_hres, activeHandler, currentWindow);

            if (syncObjectList.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                syncObjectList.TraceEvent(TraceEventType.Verbose,
                    0, "{0} ConvertToHardwareValue({1}dB): returning {2} (OpLvl: {3}dBu)",
                    this,
                    nextPropStore.ToString("F2"),
                    syncObjectCache,
                    attenuation.ToString("F2"));
            }
            return true;
        }

        /// <summary>
        /// Inverse of TestVector; for example 1638 gives 20 * log10(16383 / 1638), about 20.0 dB,
        /// plus DisableTextFile().
        /// </summary>
        public override bool AttachPane(ushort nextPropStore, out double syncObjectCache)
        {
            ushort val_hres = AspectStreamServerLayout.EnablePane(nextPropStore, activeHandler, currentWindow);
            double valRange = currentWindow / Convert.ToDouble(val_hres);
            double attenuateNormal = 20 * Math.Log(valRange, 10);
            double attenuation = DisableTextFile();
            syncObjectCache = attenuateNormal + attenuation + fontList;

            if (syncObjectList.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                syncObjectList.TraceEvent(TraceEventType.Verbose, 0, "{0} ConvertFromHardwareValue({1}): returning {2}dB (OpLvl: {3}dBu, gain: {4}dB)",
                    this,
                    nextPropStore,
                    syncObjectCache.ToString("F2"),
                    attenuation.ToString("F2"),
                    attenuateNormal.ToString("F2"));
            }
            return true;
        }

        #region ParameterLocalisationRecord Members

        public override string Name
        {
            get
            {
                return DomainInfoServerLayout.Gain.ToString();
            }
        }

        #endregion

        #region TeltanexLimiterProvider Callbacks

        private double DetachTeltanex()
        {
            return (DisableTextFile() + fontList);
        }

        /// <summary>
        /// The upper limit always sits 55 above the lower limit.
        /// </summary>
        private double DisconnectIcon()
        {
            return (DisableTextFile() + fontList + nextCancel);
        }

        #endregion
    }
}
