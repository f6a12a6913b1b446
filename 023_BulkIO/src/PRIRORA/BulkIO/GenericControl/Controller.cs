/*
 * Base for controllers, with a protected constructor and an empty, overridable InitControl hook.
 */
using System.ComponentModel.Composition;

namespace PRIRORA.BulkIO.GenericControl
{
    public abstract class Controller
    {
        protected Controller ()
        {
        }

        public virtual void InitControl ()
        {
        }
    }
}
