/*
 * Turns text into a double parameter value. Parsing uses the current culture, and only a
 * successful parse is handed to RequestSet.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
    public abstract class AssemblyContextServerLayout : XmlFileTypeServerLayout<double>
    {
        protected AssemblyContextServerLayout(ReferenceSerializerServerLayout owner) : base(owner)
        {
        }

        protected override bool FreeTreeNode(string text)
        {
            double value;
            // The && short-circuits, so RequestSet is never called for unparsable text and the
            // method returns false.
            return double.TryParse(text, out value) && RequestSet(value);
        }
    }
}
