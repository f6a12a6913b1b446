/*
 * Exposes one shared Imports object, created once before first use and always returned by the
 * static Instance property.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels
{
    public class Imports : RemotingFramework.Imports
    {
        public Imports()
        {
        }
        private static readonly Imports nameToken = new Imports();
        public static Imports Instance => nameToken;
    }

}
