/*
 * Fire points for cue output actions; zero means Unknown.
 */
namespace PRIRORA.NetworkTypes {
    public enum CueOutputActionFirePoint {
        Unknown = 0,
        AfterSceneRecall = 1,
        BeforeSceneRecall = 2,
        SceneEnd = 3,
    }
}
