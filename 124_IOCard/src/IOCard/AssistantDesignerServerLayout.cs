using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

    public interface AssistantDesignerServerLayout : ReferenceSerializerServerLayout
    {
        #region Properties

        /// <summary>
        /// Lock object shared between the memory-update path and the gain parameter.
        /// </summary>
        object DisposeActivator { get; }

        DeploymentResolverServerLayout NavigateCommand { get; }

        XmlFileServiceServerLayout HideImage { get; }

        AssemblyTypeServerLayout UncheckActivator { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Writes a raw gain word; false means the write was refused or failed.
        /// </summary>
        bool ReplaceAssembly(ushort value);

        bool DisposeDomain(out ushort value);

        #endregion
    }
}
