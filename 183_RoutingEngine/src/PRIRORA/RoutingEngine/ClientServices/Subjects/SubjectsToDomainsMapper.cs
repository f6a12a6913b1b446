/*
 * Abstract base for strategies that turn a collection of subjects into a SubjectDomainMap. The
 * concrete class is chosen by SubjectStyle.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
    public abstract class SubjectsToDomainsMapper
    {
        public abstract SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjects);
    }
}
