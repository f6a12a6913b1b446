/*
 * Holds the showfile path text for one quick-load slot, built from a text assigner, console
 * storage and no grouping. When its text value reaches hardware, it hands the slot number and text
 * to the shared TextFileTree, which stores the path on that slot's load switch and refreshes the
 * switch's LED.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class ActionConverter : TextGenericFunction
    {
        private readonly TextFileTree optionsCollection;
        public ActionConverter(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, string[] activeNames, TextFileTree colorEnabled)
            : base(new TextValueEventArgs(string.Empty), false)
        {
            optionsCollection = colorEnabled;
            SetFunctions(
                new TextGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// The slot number comes from the assigner's index, and it is the key TextFileTree looks up
        /// in QuoteActivity.
        /// </summary>
        public int ExitPath => GenericAssignerFunction.Index;

        /// <summary>
        /// 
        ///     Override internal hardware members
        /// 
        /// </summary>
        protected override void UpdateHardware()
        {
            optionsCollection.QuoteActivity(ExitPath, CurrentTextValue.TxtValue);
        }
    }
}
