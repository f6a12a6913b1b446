namespace PRIRORA.UtilsLib
{
    using System.Threading.Tasks;

    /// <summary>
    /// Controls the operating system's services (the platform supplies the implementation).
    /// </summary>
    public interface IServiceManagement
    {
        /// <summary>
        /// Stops the named service if it runs and starts it again; the task ends when it is
        /// running.
        /// </summary>
        Task RestartServiceAsync(string serviceName);
    }
}
