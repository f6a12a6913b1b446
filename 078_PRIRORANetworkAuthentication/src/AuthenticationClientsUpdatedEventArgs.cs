/*
 * Carries the current set of authenticating client records to handlers of a clients-updated
 * notification.
 */
namespace PRIRORA.NetworkAuthentication {
  using System.Collections.Generic;

  public class AuthenticationClientsUpdatedEventArgs {
    public AuthenticationClientsUpdatedEventArgs(IEnumerable<AuthenticatingClientInformation> clientInformationList) {
      ClientInformation = clientInformationList;
    }
    public IEnumerable<AuthenticatingClientInformation> ClientInformation { get; private set; }
  }
}
