/*
 * Declares a contract with one read-only flag and two parameterless actions.
 */
namespace SystemStartSequencer
{
    public interface ContextAttribute
    {
        bool HideStream { get; }

        void DisableDeployment();

        void ConnectEditor();
    }
}
