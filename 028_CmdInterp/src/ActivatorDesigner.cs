/*
 * Extension that turns a bool into "X" when true and an empty string otherwise.
 */
namespace PRIRORA.CmdInterp
{
    public static class ActivatorDesigner
    {
        public static string RebuildDeployment(this bool value)
        {
            if (!value)
            {
                return string.Empty;
            }

            return "X";
        }
    }
}
