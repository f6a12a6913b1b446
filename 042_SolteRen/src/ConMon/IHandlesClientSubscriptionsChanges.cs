/*
 * Callback contract that receives an array of changed client subscriptions.
 */
namespace SolteRen.ConMon
{

    public interface IHandlesClientSubscriptionsChanges
    {

        void ProcessChanges(ClientSubscription[] changedSubscriptions);

    }

}
