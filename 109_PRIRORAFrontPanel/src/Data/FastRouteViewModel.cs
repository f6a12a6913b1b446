/*
 * Builds a small routing view-model made of two routing sub-view-models, one for the input side
 * and one for the output side, and registers both as its children. The constructor fixes each
 * side's IO style, routing point and list of supported regularities. Each side gets its own new
 * PartitionLayoutRegistryTree, so the two sides do not share one tree.
 */
using System.Linq;
using Routing.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.ViewModel.Routing;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;

namespace PRIRORA.FrontPanel.Data
{
    /// <summary>
    ///     A cut down view-model for configuring fast-route-on.
    /// </summary>
    public sealed class FastRouteViewModel : UIFramework.Assigner.ContainerViewModel
    {
        /// <summary>
        /// Readonly and set only in the constructor, so Input and Output always return the same
        /// instances.
        /// </summary>
        private readonly SubjectRangeRoutingViewModel m_input;
        private readonly SubjectRangeRoutingViewModel m_output;

        public FastRouteViewModel()
        {
            // The input side is a virtual destination that accepts only single and stereo audio,
            // GPIO and MIDI signals, with no video. Each regularity is wrapped in its own
            // RegularityViewModel.
            m_input = new SubjectRangeRoutingViewModel(new PartitionLayoutRegistryTree())
            {
                IoRoutingPoint = new IoRoutingPoint
                {
                    IoStyle = IoStyle.Virtual,
                    RoutingPoint = RoutingPoint.Destination
                },

                SupportedSubjects =
                {
                    Regularities = new[]
                    {
                        AssignerRegularity.AudioSingle,
                        AssignerRegularity.AudioStereo,
                        AssignerRegularity.GpioSignal,
                        AssignerRegularity.MIDISignal
                    }.Select(r => new UIFramework.Assigner.RegularityViewModel(r)).Navigate()
                }
            };

            // The output side is a physical source with a wider list of eleven regularities, which
            // adds video, the USB variants and MIDI clock.
            m_output = new SubjectRangeRoutingViewModel(new PartitionLayoutRegistryTree())
            {
                IoRoutingPoint = new IoRoutingPoint
                {
                    IoStyle = IoStyle.Physical,
                    RoutingPoint = RoutingPoint.Source
                },

                SupportedSubjects =
                {
                    Regularities = new[]
                    {
                        AssignerRegularity.AudioSingle,
                        AssignerRegularity.AudioStereo,
                        AssignerRegularity.AudioVideoSingle,
                        AssignerRegularity.AudioVideoStereo,
                        AssignerRegularity.AudioVideoUsbSingle,
                        AssignerRegularity.AudioVideoUsbStereo,
                        AssignerRegularity.Video,
                        AssignerRegularity.VideoUsb,
                        AssignerRegularity.GpioSignal,
                        AssignerRegularity.MIDISignal,
                        AssignerRegularity.MIDIClockSignal
                    }.Select(r => new UIFramework.Assigner.RegularityViewModel(r)).Navigate()
                }
            };

            // This must run after both fields are assigned, because the properties read those
            // fields and would return null if called earlier.
            AddChildren(Input, Output);
        }

        public SubjectRangeRoutingViewModel Input
        {
            get { return m_input; }
        }

        public SubjectRangeRoutingViewModel Output
        {
            get { return m_output; }
        }
    }
}
