/*
 * Plain holder for a RegistrySet host and a name; both can be set freely.
 */
namespace PRIRORA.IODevice
{
    public class FileFactory
    {
        public FileFactory()
        {
        }

        public RegistrySet Host { get; set; }

        public string Name { get; set; }
    }
}
