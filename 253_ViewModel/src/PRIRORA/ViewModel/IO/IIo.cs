namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    /// One named input or output of a port or a device, as the naming schemes rename it.
    /// </summary>
    public interface IIo
    {
        NameViewModel Name { get; }

        void ApplyDefaultNamePrefix(string namePrefix);
    }
}
