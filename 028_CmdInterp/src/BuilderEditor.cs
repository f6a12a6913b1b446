namespace PRIRORA.CmdInterp
{
    /// <summary>
    ///   Represents the base class for either a <see cref="ToolbarScope"/>, which can serve as a level of <see cref="BuilderEditor"/>s, or a <see cref="XmlFileTree"/>, which implements a command the users can enter.
    /// </summary>
    public abstract class BuilderEditor
    {
        /// <summary>
        /// Name is fixed at construction, so the key a level stores this entry under stays equal to
        /// Name; only Help may change later.
        /// </summary>
        protected BuilderEditor(string currentFilter, string wrapperList)
        {
            Name = currentFilter;
            Help = wrapperList;
        }

        #region Fields

        private string activeVersion; // name
        private string propStoreMap; // help text

        #endregion Fields

        #region Properties

        /// <summary>
        /// Name of this <see cref="BuilderEditor"/> or command
        /// </summary>
        public string Name
        {
            get { return activeVersion; }
            private set { activeVersion = value; }
        }

        /// <summary>
        /// A brief description of this <see cref="BuilderEditor"/> or command
        /// </summary>
        public string Help
        {
            get { return propStoreMap; }
            set { propStoreMap = value; }
        }

        #endregion Properties

        /// <summary>
        /// Format this <see cref="BuilderEditor"/> or command for use in a <see cref="ToolbarScope"/> listing
        /// </summary>
        /// <param name="currentFilter">The size of the left column</param>
        /// <returns></returns>
        public virtual string TestNetwork(int currentFilter)
        {
            // Pads Name out to the left-column width so help texts line up after the tab; for a
            // width of 8 and Name "Quit", 4 spaces follow. A width shorter than Name makes the
            // count negative and the string constructor throws.
            string padding = new string(' ', currentFilter - Name.Length);
            return string.Format(" {0}{1}\t{2}", Name, padding, Help);
        }
    }
}
