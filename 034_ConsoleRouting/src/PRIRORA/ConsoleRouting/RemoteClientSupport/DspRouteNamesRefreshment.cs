/*
 * Lets remote client code subscribe to DSP route name changes. Composition creates one shared
 * instance, exported as a bootstrap component and as its own type, holding the DspSignalRouter it
 * imports. The constructor publishes that instance through the static Instance. Each
 * ConfigureHandling overload wraps the caller's handler in a source or destination refresher, adds
 * it to DspRouteNamesChangeNotifier and returns it.
 */
using System.ComponentModel.Composition;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    /// <summary>
    /// Provides a place for dsp route name changes notification to be configured by RemoteClient code.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Object is disposable but disposal isn't necessary.")]
    public class DspRouteNamesRefreshment : ServerBootstrapComponent
    {
        #region Attributes

        private readonly DspSignalRouter dspSignalRouter;

        /// <summary>
        /// Set only by the constructor, so Instance is null until composition has created this
        /// part.
        /// </summary>
        private static DspRouteNamesRefreshment instance;

        #endregion Attributes

        #region Constructors

        [ImportingConstructor]
        private DspRouteNamesRefreshment([Import]DspSignalRouter dspSignalRouter)
        {
            this.dspSignalRouter = dspSignalRouter;

            // Publishing from the constructor lets code outside composition reach the shared part
            // through the static property.
            Instance = this;
        }

        #endregion Constructors

        #region Properties

        public static DspRouteNamesRefreshment Instance
        {
            get { return instance; }
            private set { instance = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Each call registers a new refresher, so calling twice with the same handler registers
        /// two; the returned refresher is the object that was added to the notifier.
        /// </summary>
        public DspSourceRouteNamesRefresher ConfigureHandling(DspSourceRouteNamesRefresher.IHandler sourceRefreshHandler)
        {
            PriroraAssert.Assert(sourceRefreshHandler != null, $"{nameof(sourceRefreshHandler)} != null");

            var refresher = new DspSourceRouteNamesRefresher(dspSignalRouter, sourceRefreshHandler);
            DspRouteNamesChangeNotifier.AddHandler(refresher);
            return refresher;
        }

        /// <summary>
        /// Works like the source overload, but builds a destination refresher around the same
        /// DspSignalRouter.
        /// </summary>
        public DspDestRouteNamesRefresher ConfigureHandling(DspDestRouteNamesRefresher.IHandler destRefreshHandler)
        {
            PriroraAssert.Assert(destRefreshHandler != null, $"{nameof(destRefreshHandler)} != null");

            var refresher = new DspDestRouteNamesRefresher(dspSignalRouter, destRefreshHandler);
            DspRouteNamesChangeNotifier.AddHandler(refresher);
            return refresher;
        }

        #endregion Methods
    }
}
