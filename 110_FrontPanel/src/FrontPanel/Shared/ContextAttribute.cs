/*
 * Abstract receiver of user input values, passed by DiskTree to PageLoader.
 */
namespace FrontPanel.Shared
{
    using PRIRORA.NetworkTypes;

    public abstract class ContextAttribute
    {
        public abstract void UserInput(ValueEventArgs args);
    }
}
