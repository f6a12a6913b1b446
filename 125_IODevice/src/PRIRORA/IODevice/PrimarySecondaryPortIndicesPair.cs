/*
 * A pair of primary and secondary port indices that can be changed after creation; both default to
 * zero.
 */
namespace PRIRORA.IODevice;

public struct PrimarySecondaryPortIndicesPair {
    public int PrimaryIndex { get; set; }

    public int SecondaryIndex { get; set; }
}
