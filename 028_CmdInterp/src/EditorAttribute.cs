using System;
using System.Text;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// A command that runs an action, either directly or with the
    /// parameters given by its toolbox items.
    /// </summary>
    public class EditorAttribute : SelectionConverter
    {
        private readonly OutlineInfo _action;
        private readonly PluginDictionary _action2;
        private readonly ToolboxQueue[] _aconfig;

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdInterp.EditorAttribute"/> class.
        /// </summary>
        /// <param name="theName">Name.</param>
        /// <param name="theHelp">Help.</param>
        /// <param name="anAction">An action.</param>
        public EditorAttribute(string theName, string theHelp, OutlineInfo anAction)
            : base(theName, theHelp)
        {
            _action = anAction;
            _action2 = null;
            _aconfig = null;

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdInterp.EditorAttribute"/> class.
        /// </summary>
        /// <param name="theName">Name.</param>
        /// <param name="theHelp">Help.</param>
        /// <param name="anAction">An action.</param>
        /// <param name="params">Parameters.</param>
        public EditorAttribute(string theName, string theHelp, PluginDictionary anAction, params ToolboxQueue[] @params)
            : base(theName, theHelp)
        {
            _action = null;
            _action2 = anAction;
            _aconfig = @params;
        }

        /// <summary>
        /// Call the command from the command menu.
        /// </summary>
        public void RegisterEditor()
        {
            // A command built with parameter items runs the second action, and only when every
            // item in the collection built from them is valid. Otherwise the action is skipped
            // without an error.
            if (_aconfig == null)
                _action();
            else
            {
                var toolbs = new ToolbarCollection(_aconfig);
                if (toolbs.Valid)
                    _action2(toolbs);
            }
            // A blank line follows every run, even when the action was skipped.
            Console.WriteLine();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="CmdInterp.EditorAttribute"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="CmdInterp.EditorAttribute"/>.</returns>
        public override string ToString()
        {
            System.Text.StringBuilder sbuffer = new System.Text.StringBuilder();

            sbuffer.AppendLine(" " + Help);
            sbuffer.AppendLine();

            // Without parameter items only the help text and a blank line are returned.
            if ((_aconfig != null) && (_aconfig.Length > 0))
            {
                // Sorting by length puts the longest name last, and that length becomes the pad
                // width for every item. Names "a", "abc" and "ab" give a width of 3.
                var ist = _aconfig.OrderBy(NameLength);
                var bla = ist.Last().ToString();
                var tmpMax = bla.Length;
                // Items print in the order they were given; the sort only finds the width.
                foreach (var item in _aconfig)
                    sbuffer.AppendLine(item.ChangeMemory(tmpMax));
            }
            return sbuffer.ToString();
        }

        /// <summary>
        /// Gets the length of the item's display name.
        /// </summary>
        /// <returns>The length.</returns>
        /// <param name="item">Item.</param>
        private static int NameLength(ToolboxQueue item)
        {
            return item.ToString().Length;
        }
    }
}
