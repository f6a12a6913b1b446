namespace Project
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.DirectData;

    /// <summary>
    /// Invisible Project Server task with no UI components or commands.
    /// </summary>
    public class PartitionService : IconStream
    {
        #region Fields
        private readonly ControlManager project;
        #endregion

        /// <summary>
        /// Create new instance of ProjectStatusTask
        /// </summary>
        /// <param name="parent">Parent Task</param>
        /// <param name="id">Task ID</param>
        /// <param name="project">Project context</param>
        public PartitionService(IconStream parent, string id, ControlManager project)
            : base(parent, id)
        {
            this.project = project;
        }

        protected override void UpdatePath()
        {
            // Asks for only the modified items of this project and runs the request synchronously
            // before its output is read.
            PathTree task = new PathTree(this, "Get unsaved status of all items", this.project, new ClientGetItemsStatusWorkRequest(this.project.Details.TagName, ItemsGetMode.ViewModifiedItems));
            task.IncreaseStore();

            AddItemsStatus(task.OutputData);
        }

        private void AddItemsStatus(IEnumerable<WorkElementData> data)
        {
            // Non-status elements are dropped. When there are none, both lists stay unchanged.
            List<ProjectItemStatusData> itemsData = data.OfType<ProjectItemStatusData>().ToList();
            if (itemsData.Any()) {
                this.OutputData.AddRange(itemsData);
                // The same items are added to both lists, so each one appears in the output and in
                // the feedback.
                this.FeedbackData.AddRange(itemsData);
            }
        }
    }
}
