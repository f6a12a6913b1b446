/*
 * Wraps a DatabaseListAspectToken and passes through its selection and address. On request it
 * looks up routes for that address and reports them, together with the selection, through the
 * activeFont event.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    public sealed class DirectoryScopeAspectToken<T0> where T0 : class, StreamSerializerAspectToken
    {
        #region Fields

        private readonly DatabaseListAspectToken<T0> source;

        #endregion

        public DirectoryScopeAspectToken(DatabaseListAspectToken<T0> source)
        {
            this.source = source;
        }

        public T0 ReduceSelection
        {
            get { return source.ReduceSelection; }
        }

        public PRIRORA.SolraLor.Address PublishClient
        {
            get { return source.PublishClient; }
        }

        public void BatchBuildTemplate()
        {
            // The lookup and the event both run synchronously, so every handler is called on the
            // caller's thread before BatchBuildTemplate returns.
            PRIRORA.RoutingEngine.Route[] l = PRIRORA.RoutingEngine.Router.EditImage.DisableBookmark.ProcessPackage(PublishClient, NetworkTypes.RoutingAssignerArgs.IoStyle.Next);
            this.RaiseCompleted(new DialogInvokerAspectToken<T0>(ReduceSelection, l));
        }

        #region Completed Services Event

        public event EventHandler<DialogInvokerAspectToken<T0>> activeFont;

        private void RaiseCompleted(DialogInvokerAspectToken<T0> args)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            var handler = this.activeFont;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion
    }
}
