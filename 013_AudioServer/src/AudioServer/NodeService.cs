/*
 * Declares two parameterless calls with no return value.
 */
namespace AudioServer
{
    interface NodeService
    {
        void InsertPane();

        void SaveDeployment();
    }
}
