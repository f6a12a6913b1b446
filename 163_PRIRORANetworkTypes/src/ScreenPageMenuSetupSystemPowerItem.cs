/*
 * Lists the two entries of the Setup menu's system power page.
 */
namespace PRIRORA.NetworkTypes {

    public enum ScreenPageMenuSetupSystemPowerItem :
        int {
            Power = 0,
            System = 1,
    }
}
