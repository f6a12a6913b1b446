/*
 * Subclasses AssignableControlAttribute without adding members, so its single constructor, taking
 * a GpiOutputParameterId, is its only addition.
 */
using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    internal class DockingPaneList : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor.
        /// </summary>
        public DockingPaneList(string activeManager, GpiOutputParameterId wrapperSet) : base(activeManager, wrapperSet)
        {
            
        }
    }
}
