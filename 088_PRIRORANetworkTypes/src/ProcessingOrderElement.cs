/*
 * Defines processing order elements with explicit values from Invalid = 0 to DynamicsSidechainFeed
 * = 26, so inserting members cannot shift existing numbers.
 */
namespace PRIRORA.NetworkTypes
{
    public enum ProcessingOrderElement
    {
        Invalid = 0,
        Input = 1,
        MultiInput = 2,
        BusSummer = 3,
        EQ = 4,
        Comp = 5,
        Gate = 6,
        Fader = 7,
        Filter = 8,
        AllPass = 9,
        Delay = 10,
        InsertA = 11,
        InsertB = 12,
        TalkbackInject = 13,
        BusTrim = 14,
        MatrixSummer = 15,
        /// <summary>
        /// Later variants such as Dynamics1, Fader2 and Input2 take new numbers instead of sitting
        /// beside Comp, Fader or Input.
        /// </summary>
        Dynamics1 = 16,
        Dynamics2 = 17,
        Fader2 = 18,
        ToneIdTbInject = 19,
        PreToneIdTb = 20,
        EmptyPath = 21,
        SimpleBusTrim = 22,
        Input2 = 23,
        BusComp = 24,
        DynamicEq = 25,
        DynamicsSidechainFeed = 26
    };
}
