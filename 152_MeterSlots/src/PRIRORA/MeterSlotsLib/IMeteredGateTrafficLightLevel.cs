/*
 * Describes a gate traffic-light meter: its bar info, a flag for metering switched off via DSP,
 * one LED intensity each for closed, transition and open, plus refresh and reset.
 */
using static PRIRORA.DisplayUtils.MeterFormatConverter;

namespace PRIRORA.MeterSlotsLib
{ 
        public interface IMeteredGateTrafficLightLevel
        {
                    SingleMeterBarInfo MeterInfo { get; set; }
                    bool MeterOffViaDsp { get; }

                    double ClosedLedIntensity { get; }

                    double TransitionLedIntensity { get; }

                    double OpenLedIntensity { get; }

                    void Refresh();

                    void Reset();
        }
}
