/*
 * Holds one int and seven doubles whose default values are set by ListPane. The constructor calls
 * ListPane, so a new instance matches one that has just been reset, and callers can call ListPane
 * again at any time to restore those defaults after using the setters.
 */
namespace AudioEngine
{
    internal class PaneStack
    {
        private int addMenu;
        private double closeAspect;
        private double generateContext;
        private double listBuilder;
        private double closePage;
        private double navigateCondition;
        private double saveStore;
        private double toggleContext;
        public PaneStack() { ListPane(); }

        /// <summary>
        /// The defaults are 0 for the int, 1.0 for five of the doubles, and 0.01 and 0.0001 for the
        /// last two; the setters accept any value without checks.
        /// </summary>
        public void ListPane()
        {
            addMenu = 0;
            closeAspect = 1.0;
            generateContext = 1.0;
            listBuilder = 1.0;
            closePage = 1.0;
            navigateCondition = 1.0;
            saveStore = 0.01;
            toggleContext = 0.0001;
        }

        public int AddMenu { get { return addMenu; } set { addMenu = value; } }
        public double CloseAspect { get { return closeAspect; } set { closeAspect = value; } }
        public double GenerateContext { get { return generateContext; } set { generateContext = value; } }
        public double ListBuilder { get { return listBuilder; } set { listBuilder = value; } }
        public double ClosePage { get { return closePage; } set { closePage = value; } }
        public double NavigateCondition { get { return navigateCondition; } set { navigateCondition = value; } }
        public double SaveStore { get { return saveStore; } set { saveStore = value; } }
        public double ToggleContext { get { return toggleContext; } set { toggleContext = value; } }
    }
}
