/*
 * Sets up a directory context whose text value is the caller's name. Its constructor passes
 * UnregisterTextFile a "SelectedSSFavoriteView" text file stack tagged "SSFV", plus a disk tree
 * and XML file set bound to this instance. The stack gets the regularity, id and userdata in that
 * order.
 */
namespace GraphicsAssigner
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using System.Runtime.CompilerServices;

    public class ActivityType : DirectoryContext
    {
        public ActivityType(string name, AssignerRegularity position, int id, int userdata)
            : base(new TextValueEventArgs(name))
        {
            this.UnregisterTextFile(new TextFileStack("SelectedSSFavoriteView", position, id, userdata, "SSFV", this), new DiskTree(this), new XmlFileSet(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
