using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// Takes the new settings an event module's settings send, and passes them on to the system.
    /// </summary>
    public interface ICommitsEventModuleSettings
    {
        void CommitEventModuleSettings(EventModuleSettingsValueEventArgs moduleSettingsArgs);
    }
}
