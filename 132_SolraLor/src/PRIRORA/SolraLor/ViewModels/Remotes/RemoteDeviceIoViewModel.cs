/*
 * Builds the view model for the input or the output side of one remote sub-host. Create finds the
 * sub-host's slot whose name contains "Input" or "Output", and the private constructor wraps the
 * sub-host as the parent and turns that slot's Io sub-domains into routable children. Name is
 * taken from the parent wrapper, so the parent must exist before Name is read. Create returns null
 * rather than throwing when the sub-host has no sub-domains or no matching slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.SolraLor.ViewModels.Remotes
{
    /// <summary>
    ///     Describes logical and/or physical input or output signals.
    /// </summary>
    public sealed class RemoteDeviceIoViewModel : DeviceIoViewModelBase
    {
        /// <summary>
        ///     Initializes a new instance of the Device Io View Model class.
        /// </summary>
        private RemoteDeviceIoViewModel(SubHost subHostDomain, Slot slotDomain)
        {
            PriroraAssert.Assert(subHostDomain != null, "subHostDomain is null");
            PriroraAssert.Assert(slotDomain != null, "slotDomain is null");

            // ParentDomain is assigned here, before anything can read Name, which depends on it.
            AddChildren(ParentDomain = new DomainViewModel(subHostDomain));
            AddChildren(RoutableDomains = BuildRoutableDomains(slotDomain).BuildReadOnlyObservableCollection());
        }

        /// <inheritdoc/>
        public override string Name
        {
            get
            {
                return ParentDomain.Name;
            }
        }

        /// <summary>
        ///     Gets a human-readable description of the specified <see cref="IoStyle"/>
        /// </summary>
        /// <param name="ioStyle">The IoStyle to get the description of.</param>
        /// <returns>A human-readable description of the IoStyle.</returns>
        private static string GetIoStyleDescription(IoStyle ioStyle)
        {
            PriroraAssert.Assert(ioStyle != IoStyle.None);

            string result;

            switch (ioStyle)
            {
                case IoStyle.Input:
                    result = "Input";
                    break;
                case IoStyle.Output:
                    result = "Output";
                    break;
                default:
                    // Any value other than Input or Output ends up here, including None in builds
                    // where the assert above does not stop it.
                    throw new ArgumentOutOfRangeException("ioStyle");
            }

            PriroraAssert.Assert(!string.IsNullOrEmpty(result), "result is null or empty");

            return result;
        }

        internal static RemoteDeviceIoViewModel Create(SubHost subHostDomain,
                                                                          IoStyle ioStyle)
        {
            // Creates a Device Io View Model out of IoStyle and SubHost Domain.

            PriroraAssert.Assert(subHostDomain != null, "subHostDomain is null");
            PriroraAssert.Assert(ioStyle != default(IoStyle), "ioStyle is null");

            var subDomains = subHostDomain.SubDomains;

            // A sub-host without sub-domains has no slot to build from, so the caller gets null.
            if (subDomains == null)
            {
                return null;
            }

            var regionName = GetIoStyleDescription(ioStyle);

            // Input or Output slot of that instance of SubHost
            var slot = subDomains.FirstOrDefault(domain => domain.Name.Contains(regionName)) as Slot;

            // FirstOrDefault takes the first domain whose name contains the text. If that first
            // match is not a Slot, the cast gives null here even when a later match is a Slot.
            if (slot == null)
            {
                return null;
            }

            return new RemoteDeviceIoViewModel(subHostDomain, slot);
        }

        private static IEnumerable<IoManagementDomainViewModel> BuildRoutableDomains(Slot slotDomain)
        {
            List<IoManagementDomainViewModel> result = new List<IoManagementDomainViewModel>();

            foreach (var domain in slotDomain.SubDomains.Where(candidate => candidate is Io))
            {
                var io = domain as Io;

                if (io != null)
                {
                    // An Io with exactly one sub-domain becomes a single entry. Otherwise each
                    // sub-domain gets its own entry with a mono channel number worked out from the
                    // Io index and the sub-domain index. An Io with zero sub-domains falls into
                    // the loop below and adds nothing.
                    if(io.SubDomains.Count() == 1)
                    {
                        result.Add(new IoManagementDomainViewModel(io));
                    } else
                    {
                        foreach (var subDomain in io.SubDomains)
                        {
                            result.Add(new IoManagementDomainViewModel(subDomain, TalbeVik.IO.RensaviaAudioHelpers.GetMonoChannelNumber(((Domain)io).Index, subDomain.Index)));

                        }
                    }
                }
            }

            return result;
        }
    }
}
