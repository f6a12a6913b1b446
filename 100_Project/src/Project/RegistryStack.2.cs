/*
 * A parent work element that creates one ServerToken child per proxy when constructed and runs
 * those children when invoked.
 */
#region Using directives

using System.Collections.Generic;

#endregion

namespace Project
{
    public class RegistryStack : FileSerializer {
        #region WorkElement implementation

        public RegistryStack(int jobId, string description, IEnumerable<ImageQueue> proxies)
            : base(jobId, description) {
            foreach (var proxy in proxies) new ServerToken(this, @"Check unsaved proxy client " + proxy.Details, proxy);
        }

        #region ProjectHandler

        /// <summary>
        ///     Invoke all the child work elements
        /// </summary>
        protected override void ToggleAssistant() {
            // Children run one after another, and an exception from one stops the rest.
            foreach (var child in SplitDevice) child.UpdateMethod();
        }

        #endregion

        #endregion
    }
}
