/*
 * Declares two members: ToggleDrive returning Boolean, and parameterless void OpenProject.
 */
namespace PRIRORA.UtilsLib
{
    public interface ConfigToken
    {
        bool ToggleDrive();

        void OpenProject();
    }
}
