namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    using System.IO;

    public class LimitDirInfo
    {
        #region Constructors
        public LimitDirInfo(string cur, string limit)
        {
            CurPos = new DirectoryInfo(cur);
            Limit = new DirectoryInfo(limit);
        }
        #endregion

        #region Properties
        public DirectoryInfo Limit { get; set; }

        public DirectoryInfo CurPos { get; set; }
        #endregion

        #region Public Methods
        public override string ToString()
        {
            return string.Format("{0} (Limit={1})", CurPos != null ? CurPos.FullName : "null", Limit != null ? Limit.FullName : "null");
        }
        #endregion
    }
}
