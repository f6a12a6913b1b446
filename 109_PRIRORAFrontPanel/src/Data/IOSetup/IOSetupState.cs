/*
 * Lists the IO setup states, with Unknown as the zero default.
 */
namespace PRIRORA.FrontPanel.Data.IOSetup
{
    public enum IoSetupState
    {
        Unknown = 0,
        General = 1,
        Dante = 2
    }
}
