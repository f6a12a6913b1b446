/*
 * A component set that redirects its SoftKey() function slots to functions stored per soft key
 * index. SortContext replaces each SoftKey() id with the function stored under that id's Index, or
 * with NoFunction when none is stored, and passes every other id through unchanged. RebuildMethod
 * and EditConfig change that table and then call HideXmlFile.
 */
using System.Collections.Generic;
using AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class TextFileAttribute : ComponentSet, FunctionDictionary
    {
        #region Constant Values
        private const string SoftKeyFunctionName = "SoftKey()";
        #endregion

        #region Static Members
        private static readonly NetworkFunctionId NoFunction = new NetworkFunctionId("No Function", AssignerRegularity.SoftKeySelect, 0, 0,
            AssignerFunctionLocation.ProgramSpace);
        #endregion

        #region Private/Protected Member Variables
        private Dictionary<int, NetworkFunctionId> softKeyFunctions = new Dictionary<int, NetworkFunctionId>();
        #endregion

        #region Constructors
        /// <summary>
        ///     new instance of a TextFileAttribute
        /// </summary>
        public TextFileAttribute(FunctionGroupId groupId)
            : base(groupId)
        {
        }

        /// <summary>
        ///     new instance of a TextFileAttribute
        /// </summary>
        public TextFileAttribute(string name, AssignerRegularity regularity, int regular, int index)
            : this(new FunctionGroupId(name, regularity, regular, index))
        {
        }
        #endregion

        #region Methods - Protected
        protected override NetworkFunctionId SortContext(NetworkFunctionId functionId)
        {
            // Ordinal, case-sensitive name match.
            if (functionId.Name.Equals(SoftKeyFunctionName))
            {
                if (softKeyFunctions.ContainsKey(functionId.Index))
                    return softKeyFunctions[functionId.Index];

                return NoFunction;
            }
            return functionId;
        }
        #endregion


        #region Methods - Public
        public void ToggleAssistant(int index)
        {
            ReplacePage(SoftKeyFunctionName, AssignerRegularity.SoftKey, 0, index, AssignerFunctionLocation.ProgramSpace);
        }

        /// <summary>
        /// Overwrites any existing entry for index and returns true in every case; with refresh set
        /// to false, HideXmlFile is not called.
        /// </summary>
        public bool RebuildMethod(int index, NetworkFunctionId functionId, bool refresh = true)
        {
            if (softKeyFunctions.ContainsKey(index))
            {
                softKeyFunctions.Remove(index);
            }
            softKeyFunctions.Add(index, functionId);
            if (refresh)
            {
                HideXmlFile();
            }
            return true;
        }

        public void EditConfig()
        {
            // Afterwards every SoftKey() id maps to NoFunction until RebuildMethod stores new
            // entries.
            softKeyFunctions.Clear();
            HideXmlFile();
        }
        #endregion
    }
}
