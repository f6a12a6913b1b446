/*
 * Declares a contract with one read-only flag and two parameterless operations.
 */
namespace SystemStartSequencer
{
    public interface AssemblyConverter
    {
        bool DisposeOutline 
        {
            get;
        }

        void ExtractComponent();
        void ViewDialog();

    }

}
