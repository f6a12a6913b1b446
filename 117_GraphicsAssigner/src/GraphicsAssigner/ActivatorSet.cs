/*
 * Sets up a directory context whose text value starts as "en-GB". Its constructor passes
 * UnregisterTextFile three things bound to this instance: a "KeyboardInputLanguage" text file
 * stack tagged "KIL" and built from the caller's regularity, position and id, a disk tree, and an
 * XML file set.
 */
namespace GraphicsAssigner
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using System.Runtime.CompilerServices;

    public class ActivatorSet : DirectoryContext
    {
        public ActivatorSet(AssignerRegularity regularity, int position, int id)
            : base(new TextValueEventArgs("en-GB"))
        {
            this.UnregisterTextFile(new TextFileStack("KeyboardInputLanguage", regularity, position, id, "KIL", this), new DiskTree(this), new XmlFileSet(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
