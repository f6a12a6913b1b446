/*
 * Lets a component receive each hibernation state pushed by HibernationApplicator.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Hibernation
{
    public interface IHibernates
    {
        void SetHibernation(HibernationState hibernationState);
    }
}
