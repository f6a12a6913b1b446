/*
 * Attribute that forwards an output ID and a GPI input parameter ID to its base attribute.
 */
using PRIRORA.MadiBridge;
using PRIRORA.UIFramework.Assigner.Annotations;


namespace MadiBridge.ViewModels
{
    class SelectionSiteDatabaseEditor : AssignableControlAttribute
    {
        /// <summary>
        /// The base's third constructor argument is always null here.
        /// </summary>
        public SelectionSiteDatabaseEditor(string outputID, GpiInputParameterId firstLog)
            : base(outputID, firstLog, null) { }
    }
}
