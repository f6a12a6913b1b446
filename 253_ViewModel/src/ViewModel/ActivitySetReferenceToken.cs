using PRIRORA.NetworkTypes;

using System.Collections.Generic;

namespace ViewModel
{
    /// <summary>
    /// The regularity types supported by AssignerOut commands.
    /// </summary>
    internal class ActivitySetReferenceToken
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivitySetReferenceToken"/> class.
        /// </summary>
        public ActivitySetReferenceToken()
        { }

        /// <summary>
        /// The regularity types supported by AssignerOut.
        /// </summary>
        public static readonly List<AssignerRegularity> outputCollection = new List<AssignerRegularity>
                                                                             {
                                                                                 AssignerRegularity.InMonitor,
                                                                                 AssignerRegularity.OutMonitor,
                                                                                 AssignerRegularity.InPhoneDirect,
                                                                                 AssignerRegularity.OutPhoneDirect,
                                                                                 AssignerRegularity.InMadi,
                                                                                 AssignerRegularity.OutMadi,
                                                                                 AssignerRegularity.InWordClock,
                                                                                 AssignerRegularity.OutWordClock,
                                                                                 AssignerRegularity.InDante64KHz,
                                                                                 AssignerRegularity.OutDante64KHz,
                                                                                 AssignerRegularity.InDante96KHz,
                                                                                 AssignerRegularity.OutDante96KHz,
                                                                                 AssignerRegularity.InRensaviaEbu,
                                                                                 AssignerRegularity.OutRensaviaEbu,
                                                                                 AssignerRegularity.InRensavia31,
                                                                                 AssignerRegularity.OutRensavia31,
                                                                                 AssignerRegularity.InAoIP,
                                                                                 AssignerRegularity.OutAoIP,
                                                                                 AssignerRegularity.InAoIP32,
                                                                                 AssignerRegularity.OutAoIP32,
                                                                                 AssignerRegularity.InHybridIfb,
                                                                                 AssignerRegularity.OutHybridIfb,
                                                                                 AssignerRegularity.InMadi96KHz,
                                                                                 AssignerRegularity.OutMadi96KHz,
                                                                                 AssignerRegularity.In9095KHzOptical,
                                                                                 AssignerRegularity.Out9095KHzOptical,
                                                                                 AssignerRegularity.In9095KHzCoaxialBnc,
                                                                                 AssignerRegularity.InMadiL2,
                                                                                 AssignerRegularity.OutMadiL2,
                                                                                 AssignerRegularity.InMadi96KHzL2,
                                                                                 AssignerRegularity.OutMadi96KHzL2,
                                                                                 AssignerRegularity.InSixty,
                                                                                 AssignerRegularity.OutSixty,
                                                                                 AssignerRegularity.InThirtytwo,
                                                                                 AssignerRegularity.OutThirtytwo,
                                                                                 AssignerRegularity.DanteZ44,
                                                                                 AssignerRegularity.InNomOn,
                                                                                 AssignerRegularity.OutNomOn,
                                                                                 AssignerRegularity.InNomOff,
                                                                                 AssignerRegularity.OutNomOff,
                                                                                 AssignerRegularity.PilotValid,
                                                                                 AssignerRegularity.PilotStereoOn,
                                                                                 AssignerRegularity.PilotStereoOff,
                                                                                 AssignerRegularity.PilotStereoDownmix,
                                                                                 AssignerRegularity.None,
                                                                                 AssignerRegularity.PilotStereoLimiter,
                                                                                 AssignerRegularity.PilotMarsOn,
                                                                                 AssignerRegularity.PilotMarsOff,
                                                                                 AssignerRegularity.PilotMarsDefaultOff,
                                                                                 AssignerRegularity.PilotOutputGroups1,
                                                                                 AssignerRegularity.PilotOutputGroups2,
                                                                                 AssignerRegularity.PilotIvalOn,
                                                                                 AssignerRegularity.PilotIvalOff,
                                                                                 AssignerRegularity.Ts5514,
                                                                                 AssignerRegularity.PilotLayoutMadi,
                                                                                 AssignerRegularity.InPilotAoip,
                                                                                 AssignerRegularity.OutPilotAoip,
                                                                                 AssignerRegularity.InPilotSixty,
                                                                                 AssignerRegularity.OutPilotSixty,
                                                                                 AssignerRegularity.InPilotThirtytwo,
                                                                                 AssignerRegularity.OutPilotThirtytwo,
                                                                                 AssignerRegularity.PilotStereoLimiterOn,
                                                                                 AssignerRegularity.PilotStereoLimiterOff
                                                                             };

        /// <summary>
        /// The supported auto sections.
        /// </summary>
        public static readonly List<AutoSection> childWrapper = new List<AutoSection>
                                                                  {
                                                                      AutoSection.Madi,
                                                                      AutoSection.Madi96KHz,
                                                                      AutoSection.Madi96KHzL2,
                                                                      AutoSection.MadiL2,
                                                                      AutoSection.Vsm,
                                                                      AutoSection.DanteZ,
                                                                      AutoSection.Aoip,
                                                                      AutoSection.Aoip32,
                                                                      AutoSection.PilotAoip,
                                                                      AutoSection.PilotAoip32,
                                                                      AutoSection.PilotVsm,
                                                                      AutoSection.PilotVsm32,
                                                                      AutoSection.Rensavia,
                                                                      AutoSection.Rensavia31,
                                                                      AutoSection.Hybrid,
                                                                      AutoSection.Monitor,
                                                                      AutoSection.KhzNoTh,
                                                                      AutoSection.KhzOpt,
                                                                      AutoSection.KhzProToggle,
                                                                      AutoSection.Nominal,
                                                                      AutoSection.Pilot,
                                                                      AutoSection.PilotStereo,
                                                                      AutoSection.PilotMars,
                                                                      AutoSection.PilotTs5514,
                                                                      AutoSection.PilotIval,
                                                                      AutoSection.PilotStereoLimiter,
                                                                      AutoSection.Panel32Raw,
                                                                      AutoSection.Panel32Sph,
                                                                      AutoSection.WordClock,
                                                                      AutoSection.PhoneDirect,
                                                                      AutoSection.Dante64KHz,
                                                                      AutoSection.Dante96KHz,
                                                                      AutoSection.Mic,
                                                                      AutoSection.Line,
                                                                      AutoSection.Insert,
                                                                      AutoSection.Direct,
                                                                      AutoSection.Sixty,
                                                                      AutoSection.Thirtytwo,
                                                                      AutoSection.PilotSixty,
                                                                      AutoSection.PilotThirtytwo,
                                                                      AutoSection.Talkback,
                                                                      AutoSection.Oscillator,
                                                                      AutoSection.Listen,
                                                                      AutoSection.Stem,
                                                                      AutoSection.Bus,
                                                                      AutoSection.PilotOutputGroups,
                                                                      AutoSection.PilotLayout,
                                                                      AutoSection.Ifb,
                                                                      AutoSection.Matrix
                                                                  };
    }
}
