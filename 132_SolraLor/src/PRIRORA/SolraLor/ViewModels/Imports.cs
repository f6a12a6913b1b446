namespace PRIRORA.SolraLor.ViewModels
{
    /// <summary>
    /// The imports of the SolraLor view models: the services and caches the program stores once
    /// (<see cref="RemotingFramework.Imports.StoreComponents"/>) and the view models wait for.
    /// </summary>
    public class Imports : RemotingFramework.Imports
    {
        private static readonly Imports instance = new Imports();

        public static Imports Instance => instance;
    }
}
