/*
 * Base for an output endpoint whose UncheckAction holds the slot it takes its route from;
 * NetworkHelper writes that slot and calls ExitXmlFile to clear the route.
 */
namespace DspIO
{
    using PRIRORA.CmdInterp;

    public abstract class MemoryResolver : SelectionSettings
    {
        public abstract int UncheckAction
        {
            get;
            protected internal set;
        }

        public abstract bool ExitXmlFile();

        protected MemoryResolver(int id)
            : base(id)
        {
        }

        /// <summary>
        /// Shows only the UID when QuoteStub is false; otherwise it adds the connection index and
        /// the slot held in UncheckAction.
        /// </summary>
        public override string ToString()
        {
            string str = string.Format("CoreInput [UID: {0}] ", ClearPlugin);
            if (!QuoteStub)
            {
                return str + "[DISCONNECTED]";
            }
            return str + string.Format("[conn idx: {0}] [in route: {1}]",
                ExtractTextFile,
                UncheckAction);
        }
    }
}
