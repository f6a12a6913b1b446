using System;
namespace Project
{
    /// <summary>
    /// Holds the data passed to the tag assignment events.
    /// </summary>
    internal class DirectoryListRegistryTree : EventArgs
    {
    
        private string tag;
        private DeploymentSiteRegistryTree data;

        public DirectoryListRegistryTree() {
        }

        /// <summary>
        /// The Tag value that was added or removed
        /// </summary>
        public string Tag {
            get {
                return tag;
            }
            set {
                tag = value;
            }
        }
        /// <summary>
        /// A copy of the deployment associated with the Tag
        /// </summary>
        public DeploymentSiteRegistryTree Data {
            get {
                return data;
            }
            set {
                data = value;
            }
        }
    }
}
