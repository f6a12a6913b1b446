/*
 * Same shape as DockingPaneList, but its only constructor takes a GpiInputParameterId.
 */
using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    internal class EditorCollection : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor.
        /// </summary>
        public EditorCollection(string activeManager, GpiInputParameterId wrapperSet) : base(activeManager, wrapperSet)
        {
            
        }
    }
}
