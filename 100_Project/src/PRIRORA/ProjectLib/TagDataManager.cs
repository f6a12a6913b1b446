using System;
using System.Collections.Concurrent;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// The client tags that hold command data, each paired with the time its data was added.
    /// A client holds data when its tag is in the collection; command data is held while any tag is.
    /// </summary>
    public class TagDataManager
    {
        private readonly ConcurrentDictionary<string, DateTime> tagTimestamps = new ConcurrentDictionary<string, DateTime>();

        public bool HasCommandData
        {
            get { return !tagTimestamps.IsEmpty; }
        }

        public bool HasData(ProxyClientDetails details)
        {
            return details.TagName != null && tagTimestamps.ContainsKey(details.TagName);
        }
    }
}
