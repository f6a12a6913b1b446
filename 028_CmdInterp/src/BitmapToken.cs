/*
 * A command entry that runs either a plain action or, when given parameter definitions, an action
 * that receives a PageDesigner built from them. That second action runs only when the object
 * reports Valid. ToString gives the help text followed by one aligned line per parameter.
 */
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp
{
    public class BitmapToken : AssemblyDesigner
    {
        private readonly SelectionSet action;

        private readonly DialogOptions treeAction;

        private readonly BookmarkCollection[] parameters;

        public BitmapToken(string name, string help, SelectionSet action)
            : base(name, help)
        {
            this.action = action;
            treeAction = null;
            parameters = null;
        }

        public BitmapToken(string name, string help, DialogOptions action, params BookmarkCollection[] parameters)
            : base(name, help)
        {
            this.action = null;
            treeAction = action;
            this.parameters = parameters;
        }

        public void DisconnectEmulator()
        {
            // Which constructor was used is told apart by parameters, which the plain-action
            // constructor leaves null.
            if (parameters == null)
            {
                action();
            }
            else
            {
                PageDesigner tree = new PageDesigner(parameters);
                if (tree.Valid)
                {
                    treeAction(tree);
                }
            }

            // A blank line follows every run, even when the tree was not valid and nothing ran.
            System.Console.WriteLine();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(" " + Help);
            sb.AppendLine();
            if (parameters != null && parameters.Length > 0)
            {
                // The width is the longest parameter ToString length, so every help column lines
                // up and no padding goes negative.
                int maxLen = parameters.OrderBy(p => p.ToString().Length).Last().ToString().Length;
                foreach (BookmarkCollection c in parameters)
                {
                    sb.AppendLine(c.JoinPage(maxLen));
                }
            }

            return sb.ToString();
        }
    }
}
