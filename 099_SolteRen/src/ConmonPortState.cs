/*
 * Port states numbered 0 to 10, with CPS_NumPortStates set to 11, the count of states before it,
 * so it can serve as an array size or loop bound.
 */
namespace SolteRen
{
    public enum ConmonPortState
    {
        CPS_Startup = 0,
        CPS_Initialising = 1,
        CPS_Faulty = 2,
        CPS_Disabled = 3,
        CPS_Listening = 4,
        CPS_PreMaster = 5,
        CPS_Master = 6,
        CPS_Passive = 7,
        CPS_Uncalibrated = 8,
        CPS_Slave = 9,
        CPS_PassiveListening = 10,
        CPS_NumPortStates = 11,
    }
}
