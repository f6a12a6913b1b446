/*
 * WCF contract with a version query, a request-reply keep-alive, and a one-way keep-alive.
 */
using System.ServiceModel;

namespace PRIRORA.NetworkUtils
{
  [ServiceContract]
  public interface IKeepAlive
  {
    [OperationContract]
    int KeepAliveVersion();

    [OperationContract]
    string KeepAlive(string message);

    [OperationContract(IsOneWay = true)]
    void OneWayKeepAlive(string message);
  }
}
