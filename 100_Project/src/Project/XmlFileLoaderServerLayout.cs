/*
 * Project tree node that, when FindVector runs, builds a work order asking its item source for the
 * unsaved status of all items, without merge requests, and runs it with BuildDirectory. Any
 * ProjectItemStatusData in the order's output is then appended to both OutputData and
 * FeedbackData.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

namespace Project
{
    public class XmlFileLoaderServerLayout :
        ProjectTreeServerLayout
    {
        readonly WindowDictionaryServerLayout itemSource;
        
        public XmlFileLoaderServerLayout(
            ProjectTreeServerLayout parent,
            string description,
            WindowDictionaryServerLayout source
            ) : base(parent, description)
        {
            itemSource = source;
        }

        protected override void FindVector()
        {
            // Build new work order
            var wO = new BitmapTokenServerLayout(
                this,
                "Get unsaved status of all items",
                itemSource,
                new GetItemsStatusWorkRequest(itemSource.Details.TagName, ItemsGetMode.NoMergeRequests)
                );
            wO.BuildDirectory();
            AddStatusData(wO.OutputData);
        }

        // Adds the status data returned by the work order
        private void AddStatusData(IEnumerable<WorkElementData> results)
        {
            // We get back one of these
            var objects = results.OfType<ProjectItemStatusData>().ToList();

            // Results of any other type are discarded; when there are no status results, neither
            // list is touched.
            if (objects.Any())
            {
                OutputData.AddRange(objects);
                FeedbackData.AddRange(objects);
            }
        }
    }
}
