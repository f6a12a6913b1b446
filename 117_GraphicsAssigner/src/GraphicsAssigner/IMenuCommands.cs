/*
 * Declares two parameterless menu commands, Edit and Clean, that return nothing.
 */
namespace GraphicsAssigner
{
    public interface IMenuCommands
    {
        void Edit();

        void Clean();
    }
}
