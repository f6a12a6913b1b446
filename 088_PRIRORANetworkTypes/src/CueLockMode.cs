/*
 * Cue lock modes, where the zero default is Individual.
 */
namespace PRIRORA.NetworkTypes {
    public enum CueLockMode {
        Individual = 0,
        AllLocked = 1,
        AllUnlocked = 2,
    }
}
