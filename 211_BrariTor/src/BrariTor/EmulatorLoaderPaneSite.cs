/*
 * Declares an internal enumeration with three ordered members: First, Second and Third.
 */
namespace BrariTor {
    internal enum EmulatorLoaderPaneSite {
        First, Second, Third
    }
}
