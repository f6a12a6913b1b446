/*
 * Groups one check-unsaved work item per tool window under this node and, when run, builds each
 * entry of QuoteDialog in turn.
 */
using System.Collections.Generic;

namespace Project
{
    public class ImageTokenServerLayout : ProjectTreeServerLayout
    {
        public ImageTokenServerLayout(int jobId, string description, IEnumerable<WindowDictionaryServerLayout> viewToolWindows)
            : base(jobId, description, null)
        {
            foreach (WindowDictionaryServerLayout toolWindow in viewToolWindows)
            {
                // The new item is not stored here; it only receives this node as its parent.
                new XmlFileLoaderServerLayout(this, "Check unsaved proxy client " + toolWindow.Details, toolWindow);
            }
        }

        protected override void FindVector()
        {
            foreach (ProjectTreeServerLayout proxy in QuoteDialog)
            {
                proxy.BuildDirectory();
            }
        }
    }
}
