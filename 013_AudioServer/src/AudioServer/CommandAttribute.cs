/*
 * Declares an internal contract with one method, JoinClient, taking an int.
 */
namespace AudioServer
{
  internal interface CommandAttribute
  {
    void JoinClient(int activeSession);
  }
}
