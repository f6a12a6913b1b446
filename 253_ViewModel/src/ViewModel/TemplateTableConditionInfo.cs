using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace ViewModel
{
    /// <summary>
    /// This static class defines subsets of configurable regularities, that determine to which of these subsets a regularity context for
    /// matrix inputs belongs to. Matrix subsets are defined, based on the following rationale:
    /// devices are grouped, based on the fact that all (and only) the regularities within a specific device group have a (set of)
    /// configurable aspect(s) in common. So until now, we have defined the following matrix input device groups:
    /// - "activeManager"							: this group contains all regularities referring to active media devices and media manager devices with pc server network interface.
    /// - "wrapperSet"							: this group contains all sections referring to media wrapper devices.
    /// These matrix input device groups comprise one or more OAS matrix input device table template subsets.
    /// </summary>
    internal class TemplateTableConditionInfo
    {
        /// <summary>
        /// Regularities whose context falls into the "activeManager" group. Membership is decided
        /// only by this list, so a new AssignerRegularity member belongs to no group until it is
        /// added here. Order has no meaning for a membership test. Auto and Assistance are listed
        /// too, so they count as members even though their names refer to no device. The field is
        /// readonly but the list is not: Add or Remove would change the group for every reader of
        /// this shared static.
        /// </summary>
        public static readonly List<AssignerRegularity> activeManager = new List<AssignerRegularity> { AssignerRegularity.PastAMain_VideoWrapper, AssignerRegularity.PastBMain_VideoWrapper,
            AssignerRegularity.PcServerMain_VideoWrapper, AssignerRegularity.PcServerAux_VideoWrapper, AssignerRegularity.PastAMain_Pc, AssignerRegularity.PastBMain_Pc,
            AssignerRegularity.PastAMain_VideoNetwork, AssignerRegularity.PastBMain_VideoNetwork, AssignerRegularity.PcServerMain_VideoNetwork, AssignerRegularity.PcServerAux_VideoNetwork,
            AssignerRegularity.PastAMain_AudioAnalog, AssignerRegularity.PastBMain_AudioAnalog, AssignerRegularity.PastAMain_AudioWrapper, AssignerRegularity.PastBMain_AudioWrapper,
            AssignerRegularity.PcServerMain_AudioWrapper, AssignerRegularity.PcServerAux_AudioWrapper, AssignerRegularity.PastAAux_VideoWrapper, AssignerRegularity.PastBAux_VideoWrapper,
            AssignerRegularity.PastAAux_Pc, AssignerRegularity.PastBAux_Pc, AssignerRegularity.PastAAux_VideoNetwork, AssignerRegularity.PastBAux_VideoNetwork, AssignerRegularity.PastAAux_AudioWrapper,
            AssignerRegularity.PastBAux_AudioWrapper, AssignerRegularity.PastAMain_MidiWrapper, AssignerRegularity.PastAAux_MidiWrapper, AssignerRegularity.PastBMain_MidiWrapper,
            AssignerRegularity.PastBAux_MidiWrapper, AssignerRegularity.PastAMain_UsbWrapper, AssignerRegularity.PastBMain_UsbWrapper, AssignerRegularity.PastMainStream_KM, AssignerRegularity.Focus,
            AssignerRegularity.SecondaryFocus, AssignerRegularity.PastAMain_Video, AssignerRegularity.PastBMain_Video, AssignerRegularity.PcServerMain_Video, AssignerRegularity.PcServerAux_Video,
            AssignerRegularity.PastAMain_Audio, AssignerRegularity.PastBMain_Audio, AssignerRegularity.PastAAux_Video, AssignerRegularity.PastBAux_Video, AssignerRegularity.PastAAux_Audio,
            AssignerRegularity.PastBAux_Audio, AssignerRegularity.PastAMain_Midi, AssignerRegularity.PastBMain_Midi, AssignerRegularity.PastAAux_Midi, AssignerRegularity.PastBAux_Midi,
            AssignerRegularity.PastAMain_Usb, AssignerRegularity.PastBMain_Usb, AssignerRegularity.PastMainStream_Video, AssignerRegularity.PastMainStream_Audio, AssignerRegularity.PastMainStream_Midi,
            AssignerRegularity.PastMainStream_Usb, AssignerRegularity.PcServerMain_Usb, AssignerRegularity.PcServerAux_Usb, AssignerRegularity.PastMainStream_Pc, AssignerRegularity.PastMain_VideoWrapper,
            AssignerRegularity.PastMain_AudioWrapper, AssignerRegularity.PastMain_UsbWrapper, AssignerRegularity.PastMain_MidiWrapper, AssignerRegularity.Auto,
            AssignerRegularity.Assistance };

        /// <summary>
        /// Sections of the "wrapperSet" group. They are held as AutoSection values rather than
        /// AssignerRegularity, so this set and activeManager are checked against different enum
        /// types and can never share entries. Only the listed members count. Besides the Wrapper
        /// sections, the list also holds Dante, analog, RENSAVIA, MADI, SDI, HDMI, DVI and USB sections.
        /// As with activeManager, only the reference is read-only.
        /// </summary>
        public static readonly List<AutoSection> wrapperSet = new List<AutoSection> { AutoSection.PCservMain_DanteSecond, AutoSection.PCservMain_DanteFirst, AutoSection.AnalogSecond_PASTb, AutoSection.AnalogSecond_PASTa, AutoSection.PCservMain_Analog, AutoSection.RENSAVIA_DanteSecond, AutoSection.RENSAVIA_DanteFirst, AutoSection.PASTbMain_DanteSecond, AutoSection.PASTbMain_DanteFirst, AutoSection.PASTbAux_DanteSecond, AutoSection.PASTbAux_DanteFirst, AutoSection.PASTbAux_Analog, AutoSection.PASTbMain_Analog, AutoSection.PASTbMain_RENSAVIA, AutoSection.PASTbMain_MADI, AutoSection.PASTaMain_HDMISecond, AutoSection.PASTaMain_DVISecond, AutoSection.PASTaMain_DVIFirst, AutoSection.PASTaAux_DVISecond, AutoSection.PASTaAux_DVIFirst, AutoSection.PASTaAux_SDI, AutoSection.PASTaMain_SDI, AutoSection.PASTaAux_HDMIFirst, AutoSection.PASTaAux_HDMISecond, AutoSection.PASTbMain_HDMISecond, AutoSection.PASTbAux_HDMISecond, AutoSection.RENSAVIA_DVISecond, AutoSection.RENSAVIA_HDMISecond, AutoSection.PASTaMain_USB, AutoSection.PASTaAux_USB, AutoSection.PASTaMain_HDMIFirst, AutoSection.PASTbMain_USB, AutoSection.PASTbAux_HDMIFirst, AutoSection.PASTaAux_MADI, AutoSection.RENSAVIA_DanteRedundant, AutoSection.PCserv_DanteRedundant, AutoSection.PASTaMain_VideoWrapper, AutoSection.PASTaAux_VideoWrapper, AutoSection.PASTbMain_VideoWrapper, AutoSection.PASTbAux_VideoWrapper, AutoSection.PASTaMain_AudioWrapper, AutoSection.PASTaAux_AudioWrapper, AutoSection.PASTbMain_AudioWrapper, AutoSection.PASTbAux_AudioWrapper, AutoSection.PCservMain_VideoWrapper, AutoSection.PCservAux_VideoWrapper, AutoSection.PCservMain_AudioWrapper };
    }
}
