/*
 * Crawled states of an item; an unset value reads as None.
 */
namespace PRIRORA.NetworkTypes {
    public enum CrawledState {
        None = 0,
        Highlighted = 1,
        Selected = 2,
    }
}
