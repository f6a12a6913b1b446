/*
 * Defines two fixed orderings as static read-only lists, one over AssignerRegularity values and
 * one over AutoSection values. The order of the entries is the data itself: a value's rank is its
 * index in the list, which IndexOf can find. A value absent from a list has no rank there, and
 * IndexOf returns -1 for it. Both lists are built once when the type initializes and are shared by
 * every user. The class is internal, and its instances hold no state.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace ViewModel
{
    class ProcessQueuePaneSite
    {
        /// <summary>
        /// The constructor does nothing, and both lists are static, so reading them needs no
        /// instance.
        /// </summary>
        public ProcessQueuePaneSite()
        {
        }

        /// <summary>
        /// Each regularity appears once, and its position gives its place in the processing order.
        /// For example, Dial has index 0, Meter index 1, and Background comes last. The readonly
        /// modifier only stops the field from being reassigned. The List itself can still be added
        /// to, cleared or reordered by any code that can reach this type, and such a change would
        /// alter the order for every user.
        /// </summary>
        public static readonly List<AssignerRegularity> REGULARITY_ENUM_PROCESS_ORDER =
            new List<AssignerRegularity>
                {
                    AssignerRegularity.Dial,
                    AssignerRegularity.Meter,
                    AssignerRegularity.Abstract,
                    AssignerRegularity.Properties,
                    AssignerRegularity.DropDownBox,
                    AssignerRegularity.Perimeter,
                    AssignerRegularity.VUMeter,
                    AssignerRegularity.VUMeterSubject,
                    AssignerRegularity.VUMeterMonitor,
                    AssignerRegularity.VUMeterMaster,
                    AssignerRegularity.VUMeterMinMeterAssigner,
                    AssignerRegularity.VUMeterMaxMeterAssigner,
                    AssignerRegularity.StereoVUMeter,
                    AssignerRegularity.StereoVUMeterMin,
                    AssignerRegularity.StackedVUMeter,
                    AssignerRegularity.StackedVUMeterMin,
                    AssignerRegularity.NumericDisplay,
                    AssignerRegularity.Led,
                    AssignerRegularity.AnalyseButtons,
                    AssignerRegularity.HugeText,
                    AssignerRegularity.LargeText,
                    AssignerRegularity.StandardText,
                    AssignerRegularity.SmallText,
                    AssignerRegularity.JoyStick,
                    AssignerRegularity.SlidePot,
                    AssignerRegularity.EnumButtonUnselected,
                    AssignerRegularity.EnumButtonSelected,
                    AssignerRegularity.EnumButtonSelectedRed,
                    AssignerRegularity.Images,
                    AssignerRegularity.ImagesOffset,
                    AssignerRegularity.SpecificImagesButton,
                    AssignerRegularity.ProgressIndicatorPie,
                    AssignerRegularity.ProgressIndicatorBar,
                    AssignerRegularity.HorizontalIncButtons,
                    AssignerRegularity.HorizontalIncButtonsProgressCentre,
                    AssignerRegularity.VerticalIncButtons,
                    AssignerRegularity.VerticalIncButtonsProgressCentre,
                    AssignerRegularity.MomentaryButtonLong,
                    AssignerRegularity.MomentaryButtonMedium,
                    AssignerRegularity.ModalButtonMedium,
                    AssignerRegularity.ModalButtonLong,
                    AssignerRegularity.MomentaryButtonShort,
                    AssignerRegularity.ModalButtonShort,
                    AssignerRegularity.TimerButtons,
                    AssignerRegularity.TimerText,
                    AssignerRegularity.Background
                };
        /// <summary>
        /// Position gives each section's rank here too. PanePatch has index 0, PaneBackground index
        /// 1, and Overlay, Foreground, Highlights and Cursor take the last four places, so Cursor
        /// ranks after everything else. AutoSection.Background sits in the middle of this list,
        /// after Vumeters, while AssignerRegularity.Background ends the other list. The two are
        /// values of different enums, so their positions are independent. This list is mutable and
        /// shared in the same way as the one above.
        /// </summary>
        public static readonly List<AutoSection> AUTOSECTION_RENDER_ORDER =
            new List<AutoSection>()
                {
                    AutoSection.PanePatch,
                    AutoSection.PaneBackground,
                    AutoSection.LoadButtons,
                    AutoSection.DelayLargeSpaceButtonLarge,
                    AutoSection.SnapshotButton,
                    AutoSection.SnapshotButtons,
                    AutoSection.KeyboardButtons,
                    AutoSection.SSLETSEffect,
                    AutoSection.PRIRORASansSerifEtsEffect,
                    AutoSection.PRIRORASansSerifGldEffect,
                    AutoSection.PRIRORACompressorEffect,
                    AutoSection.OutputCollectionInput,
                    AutoSection.Vumeters,
                    AutoSection.Background,
                    AutoSection.ButtonsLeft,
                    AutoSection.ButtonsFarLeft,
                    AutoSection.ButtonsLeftWide,
                    AutoSection.ButtonsRight,
                    AutoSection.ButtonsFarRight,
                    AutoSection.ButtonsRightWide,
                    AutoSection.ButtonsUp,
                    AutoSection.ButtonsUpWide,
                    AutoSection.ButtonsMidWide,
                    AutoSection.ButtonsDownWide,
                    AutoSection.ButtonsDown,
                    AutoSection.ButtonsNamedWide,
                    AutoSection.Labels,
                    AutoSection.Audition,
                    AutoSection.Auditionable,
                    AutoSection.AuditionActive,
                    AutoSection.AuditionButtonArea,
                    AutoSection.AssignerButton,
                    AutoSection.InputC,
                    AutoSection.Analyse,
                    AutoSection.AnalysePort,
                    AutoSection.AnalyseLabel,
                    AutoSection.Overlay,
                    AutoSection.Foreground,
                    AutoSection.Highlights,
                    AutoSection.Cursor
                };
    }
}
