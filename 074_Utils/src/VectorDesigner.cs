/*
 * Abstract IconEventArgs whose constructor calls ClearLine, so each derived instance logs its
 * runtime type through ActivatorManager.
 */
namespace PRIRORA.UtilsLib
{
    public abstract class VectorDesigner : IconEventArgs
    {
        protected VectorDesigner()
        {
            ClearLine();
        }

        public void ClearLine()
        {
            ActivatorManager.RemovePlugin(this);
        }
    }
}
