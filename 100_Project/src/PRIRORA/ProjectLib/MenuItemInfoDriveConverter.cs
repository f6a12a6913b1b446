using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Copies a saved project folder into the server's current background save area.
    /// </summary>
    internal class MenuItemInfoDriveConverter : WorkElement
    {
        private readonly string sourceDir;

        public MenuItemInfoDriveConverter(WorkElement parent, string description, string sourceDir)
            : base(parent, description)
        {
            this.sourceDir = sourceDir;
        }

        protected override void DoTheWork()
        {
            Singleton<Project>.Instance.Server.Background.CopyBackground(sourceDir);
        }
    }
}
