/*
 * Abstract MenuProvider whose constructor calls ClearLine, so every derived instance logs its
 * runtime type through ActivatorManager when it is built.
 */
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib
{
    public abstract class ProjectConverter : MenuProvider
    {
        protected ProjectConverter()
        {
            ClearLine();
        }

        public void ClearLine()
        {
            ActivatorManager.RemovePlugin(this);
        }
    }
}
