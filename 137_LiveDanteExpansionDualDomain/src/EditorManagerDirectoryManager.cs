/*
 * Registers the inherited DeviceSampleRateHandler behaviour with MEF as a startup component,
 * adding no logic of its own.
 */
namespace LiveDanteExpansion.DualDomain
{
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

/// <summary>
/// With the Shared policy, one container hands the same single instance to every importer of
/// ILiveDanteExpansionInitComponent.
/// </summary>
[Export(typeof(ILiveDanteExpansionInitComponent))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal class EditorManagerDirectoryManager : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
{
    /// <summary>
    /// MEF can call this private constructor because of ImportingConstructor, supplying the three
    /// dependencies unchanged to the base class.
    /// </summary>
    [ImportingConstructor]
    private EditorManagerDirectoryManager(StreamingNodeBuilder captionID, ConfiguredLiveDanteExpansionDetector firstAddress, OutlineSettingsDirectoryManager rootLog)
        : base(captionID, firstAddress, rootLog)
    {
    }
}
}
