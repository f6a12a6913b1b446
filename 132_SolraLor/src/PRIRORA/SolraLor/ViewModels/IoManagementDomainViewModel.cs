using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;

namespace PRIRORA.SolraLor.ViewModels
{
    /// <summary>
    /// A domain of I/O management (an input or output, or a component of one) with the channel
    /// number it is shown under, when it has one.
    /// </summary>
    public class IoManagementDomainViewModel : DomainViewModel
    {
        public IoManagementDomainViewModel(Domain domain, ushort? channelNumber = null)
            : base(domain)
        {
            ChannelNumber = channelNumber;
        }

        public ushort? ChannelNumber { get; }
    }
}
