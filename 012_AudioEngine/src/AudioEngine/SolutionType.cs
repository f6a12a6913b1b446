/*
 * A single shared instance, created through the private constructor, implements
 * BookmarkFactoryServerLayout by forwarding DeployIcon and PrintStub to
 * DockingPaneFactory.SplitFile.
 */
using PRIRORA.RalneRen;

namespace AudioEngine
{
    public class SolutionType : IODevice.Memory.BookmarkFactoryServerLayout
    {
        SolutionType()
        { }

        public static readonly SolutionType nextPropStore = new SolutionType();

        /// <summary>
        /// Explicit implementation, so these members are reachable only through the interface.
        /// </summary>
        int IODevice.Memory.BookmarkFactoryServerLayout.DeployIcon { get { return DockingPaneFactory.SplitFile.SearchCondition; } }
        IODevice.Memory.StubInvokerServerLayout IODevice.Memory.BookmarkFactoryServerLayout.PrintStub(int index)
        {
            return DockingPaneFactory.SplitFile.PrintDevice(index);
        }
    }
}
