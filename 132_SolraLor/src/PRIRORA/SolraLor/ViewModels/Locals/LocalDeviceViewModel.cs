using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.ViewModels.Locals
{
    /// <summary>
    /// A device in a slot of this host: the slot's domain and the name of the sub-host it sits in.
    /// </summary>
    public class LocalDeviceViewModel : ViewModel
    {
        public LocalDeviceViewModel(Slot slotDomain, string subHostName)
        {
            PriroraAssert.Assert(slotDomain != null, "slotDomain is null");

            AddChildren(DeviceDomain = new DomainViewModel(slotDomain));
            SubHostName = subHostName;
        }

        public DomainViewModel DeviceDomain { get; }

        public string SubHostName { get; }
    }
}
