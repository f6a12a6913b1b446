using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Base for a command parameter; Name and Help are set once at construction.
    /// </summary>
    public abstract class ActivitySettings
    {
        #region Name
        /// <summary>
        /// Name of this command.
        /// </summary>
        public string Name { get; private set; }
        #endregion Name

        #region Help
        /// <summary>
        /// Help about this command.
        /// </summary>
        public string Help { get; private set; }
        #endregion Help

        /// <summary>
        /// Each parameter type supplies its own matching against the lists and dictionary it is
        /// given.
        /// </summary>
        internal abstract bool CheckPartition(List<string> currentFilter, List<string> wrapperList, Dictionary<string, string> previousMessage);

        #region Constructors
        protected ActivitySettings(string currentFilter, string wrapperList)
        {
            Name = currentFilter;
            Help = wrapperList;
        }
        #endregion Constructors

        #region DetachContext
        /// <summary>
        /// Name of this parameter
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion DetachContext

        #region DeployAddin
        /// <summary>
        /// String to display on help output
        /// </summary>
        /// <param name="currentFilter">Maximum character count for names</param>
        public virtual string DeployAddin(int currentFilter)
        {
            // Uses ToString rather than Name so a subclass that overrides ToString changes the
            // column text and the width it needs.
            string name = ToString();
            // Negative padding throws, so the width passed in must be at least this parameter's
            // ToString length.
            string padding = new string(' ', currentFilter - name.Length);
            return string.Format(" {0}{1}\t{2}", name, padding, Help);
        }
        #endregion DeployAddin
    }
}
