using System.IO;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// Contains the current virtualDirectory and a limit directory.
    /// </summary>
    public class LimitDirInfo
    {
        public LimitDirInfo(string cur, string limit)
        {
            CurPos = new DirectoryInfo(cur);
            Limit = new DirectoryInfo(limit);
        }

        /// <summary>
        /// Gets or sets Limit.
        /// </summary>
        public DirectoryInfo Limit { get; set; }

        /// <summary>
        /// Gets or sets CurPos.
        /// </summary>
        public DirectoryInfo CurPos { get; set; }

        /// <summary>
        /// Returns a debug paths.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} (Limit={1})", CurPos != null ? CurPos.FullName : "null", Limit != null ? Limit.FullName : "null");
        }
    }
}
