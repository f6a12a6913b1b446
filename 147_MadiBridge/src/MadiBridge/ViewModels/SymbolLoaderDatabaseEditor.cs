/*
 * Attribute that forwards an output ID and a GPI output parameter ID to its base attribute.
 */
using PRIRORA.MadiBridge;
using PRIRORA.UIFramework.Assigner.Annotations;


namespace MadiBridge.ViewModels
{
    class SymbolLoaderDatabaseEditor : AssignableControlAttribute
    {
        /// <summary>
        /// Matches the GPI input variant except for the parameter ID type; the third base argument
        /// is null.
        /// </summary>
        public SymbolLoaderDatabaseEditor(string outputID, GpiOutputParameterId firstLog)
            : base(outputID, firstLog, null) { }
    }
}
