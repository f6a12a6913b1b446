/*
 * Records what one subscriber reported during authentication, identified by an IP address and
 * component type fixed at construction. Callers fill in the other fields as the exchange goes on,
 * while the password check is worked out on each read from the shared AuthenticationDatabase
 * instance. Clone returns a field-by-field copy, and Show prints every field under the given
 * preamble.
 */
namespace PRIRORA.NetworkAuthentication {
  using PRIRORA.NetworkDatabaseLib;
  using System;
  using System.Linq;

  public class AuthenticatingSubscriberInformation : ICloneable {
    public AuthenticatingSubscriberInformation(string ipAddress, NetworkComponentType componentType) {
      IpAddress = ipAddress;
      NetworkComponentType = componentType;
    }
    public string IpAddress { get; private set; }
    public NetworkComponentType NetworkComponentType { get; private set; }

    public string BadIpAddress { get; set; }
    public int? Key { get; set; }
    public bool? WeKnowAboutThem { get; set; }
    public string WeRequirePasswordFromClient { get; set; }
    public string PasswordAttempt { get; set; }
    /// <summary>
    /// Compared with the database's current password on every read, so the result follows any
    /// change to that password; because string equality treats two nulls as equal, a null attempt
    /// matches only a null stored password.
    /// </summary>
    public bool PasswordAttemptValid {
      get {
        return PasswordAttempt == AuthenticationDatabase.Instance.Password;
      }
    }
    public bool ConnectionAccepted { get; set; }
    public bool ConnectionProblem { get; set; }
    public int? ConnectionIndex { get; set; }
    public int SessionId { get; set; }
    /// <summary>
    /// MemberwiseClone copies every field; the strings are shared but immutable and the nullable
    /// ints are values, so later setter calls on either object do not affect the other.
    /// </summary>
    public object Clone() {
      var retVal = (AuthenticatingSubscriberInformation)MemberwiseClone();
      if (Key.HasValue)
        retVal.Key = Key.Value;
      if (ConnectionIndex.HasValue)
        retVal.ConnectionIndex = ConnectionIndex.Value;
      return retVal;
    }
    public void Show(string preamble) {
      Console.WriteLine("{0}Subscriber Info For {1} on \"{2}\"", preamble, NetworkComponentType, IpAddress);
      // A null BadIpAddress means the message came from the expected address; otherwise it holds
      // the address the message actually came from.
      Console.WriteLine("{0}  Bad IP Address: {1}", preamble, (BadIpAddress == null ? "IP address OK" : "Message actually from \"" + BadIpAddress + "\""));
      Console.WriteLine("{0}  Key: {1}", preamble, (Key == null ? "[No Key]" : "[" + Key.Value.ToString() + "]"));
      // Null means the other side never answered, which is shown apart from an explicit true or
      // false.
      Console.WriteLine("{0}  We know about them: {1}", preamble, (WeKnowAboutThem == null ? "NeverAskedUs" : WeKnowAboutThem.Value.ToString()));
      Console.WriteLine("{0}  We require password from client: {1}", preamble, WeRequirePasswordFromClient);
      Console.WriteLine("{0}  Password Attempt: {1}", preamble, PasswordAttempt == null ? "[No password provided]" : "[Password provided]");
      Console.WriteLine("{0}  Password Attempt Valid: {1}", preamble, PasswordAttemptValid);
      Console.WriteLine("{0}  Connection Accepted: {1}", preamble, ConnectionAccepted);
      Console.WriteLine("{0}  Connection Problem {1}", preamble, ConnectionProblem);
      Console.WriteLine("{0}  Connection Index {1}", preamble, (ConnectionIndex == null ? "[No connection index has been set]" : "[" + ConnectionIndex.Value.ToString() + "]"));
      Console.WriteLine("{0}  Session ID {1}", preamble, SessionId);
    }
  } // End of class AuthenticatingSubscriberInformation
} // End of namespace PRIRORA.NetworkAuthentication
