/*
 * Extension methods that read the domain manager and logical device registry reached through a
 * TemplateListServerLayout. They find the local domain, list domains either by address group or by
 * tag, and collapse a component or IO address to its parent or only child when it has exactly one
 * sub-domain. QuoteReference picks between the two listing methods based on the grouping mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    internal static class AddinEditorServerLayout
    {
        /// <summary>
        /// Holds the domain list that CreatePage filters. Where is deferred, so HasTag runs only
        /// when the page's domains are enumerated.
        /// </summary>
        private sealed class DomainTagFilter
        {
            public IEnumerable<Domain> domains;

            public PageHelperServerLayout CreatePage(string tag)
            {
                return new PageHelperServerLayout(tag, this.domains.Where(domain => domain.HasTag(tag)));
            }
        }

        public static Domain DisconnectAspect(this TemplateListServerLayout source)
        {
            var netManager = source.UncheckMethod;
            return netManager.Domains.GetDomain(new Address(netManager.LocalID));
        }

        /// <summary>
        /// Any mode other than ByAddress or ByTagName throws.
        /// </summary>
        public static IEnumerable<object> QuoteReference(this TemplateListServerLayout source, GroupingMode mode, EmulatorStreamServerLayout stream)
        {
            switch (mode)
            {
                case GroupingMode.ByAddress:
                    return UncheckMethod(source);

                case GroupingMode.ByTagName:
                    return source.GenerateDockingPane(stream);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Flattens every group's domains into one sequence and skips groups that hold no domains.
        /// </summary>
        public static IEnumerable<Domain> UncheckMethod(this TemplateListServerLayout source)
        {
            var allGroups = source.UncheckMethod.Domains.AllGroups;
            var firstGroup = allGroups.Select(group => group.Value.Values);
            var validGroups = firstGroup.Where(domains => domains.Any());
            return validGroups.SelectMany(domains => domains);
        }

        /// <summary>
        /// Only top-level tag names are matched against the stream's value, and only the first
        /// match builds the page. Domains whose renderReferenceLength flag is set are then dropped.
        /// </summary>
        public static IEnumerable<object> GenerateDockingPane(this TemplateListServerLayout source, EmulatorStreamServerLayout stream)
        {
            var allTags = Enumerable.Where<GlobalTag>(source.UncheckMethod.Domains.AllTags, tag => tag.IsTopLevel);
            var matchedTags = TrecordManager.MatchTags(stream.timerInstance, allTags.Select(tag => tag.Name));

            // The filter's domain list is assigned from the logical device domains, which carry the
            // tags, before CreatePage runs here.
            var groups = new DomainTagFilter { domains = source.UncheckMethod.LogicalDevicesRegistry.AllLogicalDeviceDomains }.CreatePage(matchedTags.First());
            var allGroups = groups.ValidDomains;
            return Enumerable.Where<Domain>(allGroups, domain => !domain.renderReferenceLength);
        }


        /// <summary>
        /// The component is replaced by its parent domain only when that parent address has exactly
        /// one sub-domain. Otherwise the component is returned as it is, and a null component gives
        /// null.
        /// </summary>
        public static Domain DisableWindow(this TemplateListServerLayout source, Component component)
        {
            if (component == null)
            {
                return null;
            }

            var dm = source.UncheckMethod.Domains;
            var masterAddr = component.Address.CreateNester();
            var friends = dm.GetSubDomains(masterAddr, IoStyle.Nonspecific, 0);
            return friends.Length == 1 ? dm.GetDomain(masterAddr) : component;
        }

        /// <summary>
        /// A component address is returned unchanged. An IO address becomes its single sub-domain's
        /// address when there is exactly one, and stays as it is otherwise. Any other address gives
        /// Address.FullyMasked.
        /// </summary>
        public static Address ExitActivator(this TemplateListServerLayout source, Address address)
        {
            if (address.IsComponent)
            {
                return address;
            }

            if (address.IsIO)
            {
                var dm = source.UncheckMethod.Domains;
                var friends = dm.GetSubDomains(address, IoStyle.Nonspecific, 0);
                return friends.Length == 1 ? friends[0].Address : address;
            }

            return Address.FullyMasked;
        }
    }
}
