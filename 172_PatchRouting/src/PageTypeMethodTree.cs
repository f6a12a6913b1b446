/*
 * Builds the export list by pairing each domain from RegistrySiteMethodTree.SelectDockingPane with
 * its first route and handing the map to the translator's DisconnectBitmap. ToDictionary throws if
 * the same domain comes back twice.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace PatchRouting
{
    internal class PageTypeMethodTree
    {
        #region Fields

        private readonly MethodTypeMethodTree translator;

        public const string childWrapper = "Patching.csv";
        #endregion

        #region C'tors

        public PageTypeMethodTree(MethodTypeMethodTree translator)
        {
            this.translator = translator;
        }

        #endregion

        #region Public methods

        public IEnumerable<ClientQueueMethodTree> RebuildServer()
        {
            var distinctDestinations = RegistrySiteMethodTree.
                SelectDockingPane().
                ToDictionary(it => it, GetRoute);
            return translator.DisconnectBitmap(distinctDestinations);
        }
        #endregion

        /// <summary>
        /// FirstOrDefault gives null for a domain with no route, and DisconnectBitmap turns that
        /// into a patch with no source.
        /// </summary>
        private Route GetRoute(Domain d) => Router.Instance.Routes.GetRoutesToOrFrom(d.Address).FirstOrDefault();
    }
}
