/*
 * Carries three ints fixed at construction and exposes each through a getter-only property; the
 * fields are public too, so the properties do not prevent later writes.
 */
namespace AudioEngine
{
  public class QueueSet
  {
    public int queryID;
    public int activeFont;
    public int sessionCache;

    public QueueSet (int queryID, int activeFont, int sessionCache)
    {
      this.queryID = queryID;
      this.activeFont = activeFont;
      this.sessionCache = sessionCache;
    }

    public int PublishClient
    {
      get
      {
        return queryID;
      }
    }

    public int BatchBuildTemplate
    {
      get
      {
        return activeFont;
      }
    }

    public int SortPlugin
    {
      get
      {
        return sessionCache;
      }
    }
  }
}
