using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    /// <summary>Stands for an object that has only one main function - changing or displaying parameters.</summary>
    public abstract class Directory: SelectionStack<double>
    {
        protected Directory(RegistrySet parent) :base(parent) { }

        /// <summary>
        /// Text that fails to parse as a double, or a parsed value that RequestSet refuses, both
        /// report false, so the caller cannot tell the two cases apart.
        /// </summary>
        protected override bool PrintSelection(string text)
        {
            double val;
            if (double.TryParse(text, out val) && RequestSet(val))
                return true;
            return false;
        }
    }
}
