/*
 * Holds the state of one client going through authentication. Its IP address and component type
 * are fixed at construction, and callers set the version, session, permission, password and
 * connection fields afterwards. Show writes every field to the console, one line each, prefixed
 * with the given preamble.
 */
namespace PRIRORA.NetworkAuthentication {
  using PRIRORA.NetworkDatabaseLib;
  using System.Runtime.CompilerServices;
  using System;
  using System.Net.Sockets;

  public class AuthenticatingClientInformation {
    public AuthenticatingClientInformation(string ipAddress, NetworkComponentType componentType) {
      IpAddress = ipAddress;
      ComponentType = componentType;
    }
    public string IpAddress { get; private set; }
    public NetworkComponentType ComponentType { get; private set; }
    public int Version { get; set; }
    public int SessionId { get; set; }
    public bool AllowedToConnect { get; set; }
    public bool OtherEndKnowsAboutUs { get; set; }
    public bool PasswordRequired { get; set; }
    public string UserEnteredPassword { get; set; }
    public bool GotValidPassword { get; set; }
    public int? Key { get; set; }
    public int? ConnectionIndex { get; set; }
    public void Show(string preamble ) {
      Console.WriteLine("{0}Client information for {1} {2}", preamble, IpAddress, ComponentType );
      Console.WriteLine("{0}  Version: {1}", preamble, Version);
      Console.WriteLine("{0}  Allowed to connect: {1}", preamble,  AllowedToConnect );
      Console.WriteLine("{0}  Other end knows about us: {1}", preamble, OtherEndKnowsAboutUs);
      Console.WriteLine("{0}  Password required: {1}", preamble, PasswordRequired);
      // Only whether a password was entered is printed, never its text, and a null value shows as
      // no password.
      Console.WriteLine("{0}  User entered password: \"{1}\"", preamble, UserEnteredPassword == null ? "[No Password]" : "[Password entered]");
      Console.WriteLine("{0}  Got valid password: {1}", preamble, GotValidPassword);
      // Null Key and ConnectionIndex values print a placeholder, so an unset value can be told
      // apart from zero; for example, Key 7 prints [7].
      Console.WriteLine("{0}  Key: {1}", preamble, (Key == null ? "[No Key]" : "[" + Key.Value.ToString() + "]"));
      Console.WriteLine("{0}  Connection Index: {1}", preamble, (ConnectionIndex == null ? "[No Connection Index]" : "[" + ConnectionIndex.Value.ToString() + "]"));
      Console.WriteLine("{0}  Session ID: {1}", preamble, SessionId);
    }
  } // End of class AuthenticatingClientInformation
}
