using System.Collections.Generic;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// The DSP link group of a block type's format pages (IconQueue): the pages register here,
    /// and the pages of one link number (other than zero) share the location of the first of them
    /// whose block holds a process, writing to it (UpdateStub) and reading from it
    /// (InsertEmulator); a page that does neither keeps its block's own location.
    /// </summary>
    internal class DirectoryScope
    {
        private readonly List<IconQueue> pages = new List<IconQueue>();

        public void CleanAspect(IconQueue page)
        {
            lock (pages)
            {
                pages.Add(page);
            }
        }

        /// <summary>
        /// Re-sorts the read and write locations of the enabled pages on link number index; link
        /// zero is no group (a page there writes its own pair).
        /// </summary>
        public void SortVector(int index)
        {
            if (index == 0)
                return;

            lock (pages)
            {
                var members = pages.Where(page => page.IncreaseProject && page.CopyCondition == index).ToList();
                int? groupLocation = members.Select(page => page.DspOwner.SortVector()).FirstOrDefault(location => location.HasValue);

                foreach (var page in members)
                {
                    int? ownLocation = page.DspOwner.SortVector();
                    page.DspOwner.CheckComponent(page.UpdateStub ? groupLocation ?? ownLocation : ownLocation);
                    page.DspOwner.CleanAspect(page.InsertEmulator ? groupLocation ?? ownLocation : ownLocation);
                }
            }
        }
    }
}
