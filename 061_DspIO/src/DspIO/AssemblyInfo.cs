namespace DspIO
{
    public abstract class AssemblyInfo
    {
        public const int idInstance = -1;

        private readonly int id;
        private int? selectedId;

        protected internal AssemblyInfo(int id)
        {
            this.id = id;
        }

        public int UnregisterProcess
        {
            get { return id; }
        }


        public bool Exit
        {
            get { return selectedId.HasValue; }
        }

        public int ToggleConnection
        {
            get { return selectedId.HasValue ? selectedId.Value : idInstance; }
        }

        // Returns false when the value is already set.
        public bool UncheckAddin(int value)
        {
            if (selectedId.HasValue &&
                selectedId.Value == value) return false;
            selectedId = value;
            AttachContext();
            return true;
        }

        public bool IncreasePane()
        {
            if (!selectedId.HasValue) return false;
            selectedId = null;
            AttachContext();
            return true;
        }


        protected virtual void AttachContext() { }
    }
}
