/*
 * Declares an internal contract: two read-only int properties and two int-keyed methods returning
 * bool.
 */
namespace AudioServer
{
  internal interface ClientCollection
  {
    int NumInputs { get; }

    int ReplaceCommand { get; }

    bool GenerateBookmark(int activeSession, double parentLock);

    bool ClearContext(int activeSession, int parentLock = 0);
  }
}
