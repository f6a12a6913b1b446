namespace Project
{
    using System.IO;

    using PRIRORA.ProjectLib;

    using PRIRORA.TempestUtils;

    /// <summary>
    /// Deletes this client's folder under the project temp directory, including its contents; a
    /// missing folder is not an error.
    /// </summary>
    internal class XmlFileLoaderSymbolSite : WorkElement
    {
        private readonly ProxyClient proxy;

        public XmlFileLoaderSymbolSite(WorkElement parent, string description, ProxyClient proxy)
            : base(parent, description)
        {
            this.proxy = proxy;
        }

        protected override void DoTheWork()
        {
            string dir = Path.Combine(
                SystemFilePaths.ProjectTempDir,
                this.proxy.Details.TagName);
            if (Directory.Exists(dir))
            {
                Directory.Delete(
                    dir,
                    true);
            }
        }
    }
}
