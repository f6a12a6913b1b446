/*
 * Maps a client connection command to display text: Unban becomes "Un-ban" and every other value
 * uses its enum name.
 */
namespace PRIRORA.NetworkTypes
{
    public static class ClientConnectionCommandEx
    {
        public static string UserDescription(this ClientConnectionCommand cmd)
        {
            switch(cmd)
            {
                case ClientConnectionCommand.Unban: return "Un-ban";
                default: return cmd.ToString();
            }
        }
    }
}
