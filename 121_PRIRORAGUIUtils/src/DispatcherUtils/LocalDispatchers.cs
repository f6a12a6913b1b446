/*
 * Singleton holding the application's dispatcher plus two dispatchers on their own background
 * threads, named "Meters Dispatcher" and "Alternative UI Dispatcher". Init must be called once,
 * before Instance is read, and builds the instance. The constructor creates each dedicated
 * dispatcher through LocalDispatcherCreator. The properties hand out the captured dispatchers,
 * passing each through PriroraAssert first.
 */
using PRIRORA.UtilsLib;
using System.Windows;
using System.Windows.Threading;

namespace PRIRORA.GUIUtils.DispatcherUtils
{
    /// <summary>
    /// Holds the main WPF dispatcher and creates long-standing WPF dispatchers for
    /// a) meter reading operations
    /// b) alternative UI operations that would otherwise block the UI thread.
    /// </summary>
    public class LocalDispatchers
    {
        private readonly Dispatcher _mainDispatcher;
        private readonly Dispatcher _metersDispatcher;
        private readonly Dispatcher _alternativeDispatcher;
        private static LocalDispatchers _instance;

        private LocalDispatchers()
        {
            PriroraAssert.Assert(_mainDispatcher == null, "Attempt to call LocalDispatchers.Init() more than once!");
            // Read from Application.Current, so Init must run after the WPF Application has been
            // created; otherwise Application.Current is null and this line throws.
            _mainDispatcher = Application.Current.Dispatcher;

            // Each LocalDispatcherCreator blocks until its thread's dispatcher is assigned, so
            // Init returns only after both dedicated dispatchers exist.
            var metersDispatcher = new LocalDispatcherCreator("Meters Dispatcher");
            _metersDispatcher = metersDispatcher.TheDispatcher;

            var alternativeDispatcher = new LocalDispatcherCreator("Alternative UI Dispatcher");
            _alternativeDispatcher = alternativeDispatcher.TheDispatcher;
        }

        public static LocalDispatchers Instance
        {
            get
            {
                PriroraAssert.Assert(_instance != null, "LocalDispatchers.Instance called but no LocalDispatchers has been created");
                return _instance;
            }
        }

        public static void Init()
        {
            PriroraAssert.Assert(_instance == null, "LocalDispatchers: Attempt to create more than one instance.");
            _instance = new LocalDispatchers();
        }

        public Dispatcher MainDispatcher
        {
            get
            {
                PriroraAssert.Assert(_mainDispatcher != null);
                return _mainDispatcher;
            }
        }

        public Dispatcher MetersDispatcher
        {
            get
            {
                PriroraAssert.Assert(_metersDispatcher != null);
                return _metersDispatcher;
            }
        }

        public Dispatcher AlternativeDispatcher
        {
            get
            {
                PriroraAssert.Assert(_alternativeDispatcher != null);
                return _alternativeDispatcher;
            }
        }
    }
}
