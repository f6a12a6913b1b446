/*
 * Decides whether a session's mapped subjects need the huge-unit prefix. It does this by looking
 * for a connectable place among the domains the map resolves.
 */
namespace RoutingEngine.ClientServices {
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.SolraLor;
    using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

    internal static class SubjectDomainMapStatic {
        internal static bool IsAddHugeUnitPrefix(this SubjectDomainMap map, IoStyle subjectIoStyle) {
            if (subjectIoStyle != IoStyle.Assignable)
                return false;

            var subjects = map?.Subjects;
            if (subjects == null)
                return false;

            // Returns true as soon as one mapped domain either has a sub-domain that
            // IsPlaceForConnect, or has no sub-domains and is such a place itself. A domain that
            // has sub-domains, none of which qualify, is not checked itself.
            foreach (var subject in subjects) {
                var found = map.GetDomain(subject);
                if (found != null) {
                    var children = NetManager.Instance.Domains.GetSubDomains(found.Address, IoStyle.Indefinite, Signals.Original);
                    if (children.Any(element => element.IsPlaceForConnect()))
                        return true;
                    if (children.Length == 0 && found.IsPlaceForConnect()) {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
