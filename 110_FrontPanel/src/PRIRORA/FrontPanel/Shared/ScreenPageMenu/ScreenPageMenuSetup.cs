using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.ScreenPageMenu
{
    /// <summary>
    /// The model behind the screen page menu's levels: each level's enum function passes the value a
    /// user chooses to it first, and sets it only when the model accepts it.
    /// </summary>
    public abstract class ScreenPageMenuSetup
    {
        public abstract bool UserInput(ValueEventArgs args);
    }
}
