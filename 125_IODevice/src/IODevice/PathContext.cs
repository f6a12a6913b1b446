/*
 * Factories that build a DeploymentManager from a FileFactory and an attribute list. The first
 * ReadOnlyAttribute in the list sets IsLocallyReadOnly, which is false when there is none.
 * ReferenceInvoker is exported as a PathContext for composition.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Linq;

namespace PRIRORA.IODevice
{
    public abstract class PathContext
    {
        protected abstract DeploymentManager LoadMenuItem(FileFactory factory, object[] attributes);

        internal DeploymentManager RebuildNode(FileFactory factory, object[] attributes)
        {
            // LoadMenuItem must not return null, because Apply writes to the manager it returns.
            return Apply(this.LoadMenuItem(factory, attributes), attributes);
        }

        private static DeploymentManager Apply(DeploymentManager manager, IEnumerable<object> attributes)
        {
            var readOnly = attributes.OfType<ReadOnlyAttribute>().FirstOrDefault();
            manager.IsLocallyReadOnly = readOnly != null ? readOnly.IsReadOnly : false;
            return manager;
        }
    }

    [Export(typeof(PathContext))]
    public abstract class ReferenceInvoker : PathContext
    {
    }
}
