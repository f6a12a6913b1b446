/*
 * An exception type that only forwards a message, and optionally an inner exception, to Exception.
 */
using System;

namespace Project
{
    public class GroupSettingsRegistryTree : Exception
    {
        /// <summary>
        /// The second argument becomes InnerException, keeping the causing exception attached.
        /// </summary>
        public GroupSettingsRegistryTree(string urlList, Exception cancelInitialized) : base(urlList, cancelInitialized)
        {
        }

        public GroupSettingsRegistryTree(string urlList) : base(urlList)
        {
        }
    }
}
