/*
 * Deletes the client's folder, named by its TagName, under the project temp directory, together
 * with all its contents. If the folder does not exist, nothing happens.
 */
namespace Project
{
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;
    using System.IO;

    internal class DomainSerializerBuilderType : WorkElement
    {
        private readonly ProxyClient proxyClient;

        public DomainSerializerBuilderType(WorkElement parent, string name, ProxyClient client) : base(parent, name, null)
        {
            this.proxyClient = client;
        }

        protected override void DoTheWork()
        {
            string path = Path.Combine(SystemFilePaths.ProjectTempDir, this.proxyClient.Details.TagName);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
