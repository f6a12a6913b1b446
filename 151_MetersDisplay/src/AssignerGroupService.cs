/*
 * Registers the meters display assigner groups by constructing a MetersAssignerGroupProvider and
 * calling its RemoveSymbol.
 */
using System.Windows;

namespace MetersDisplay
{
    public static class AssignerGroupService
    {
        public static void RegisterGroups()
        {
            var toolbar = new MetersAssignerGroupProvider();
            toolbar.RemoveSymbol();
        }
    }
}
