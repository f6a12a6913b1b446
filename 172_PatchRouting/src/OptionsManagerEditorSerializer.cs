namespace PatchRouting;

using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConsoleIO.CmdInterp;

/// <summary>
/// A class that builds the patch options from the current routes
/// </summary>
class OptionsManagerEditorSerializer
{
    /// <summary>
    /// Constant value for the patch option filename
    /// </summary>
    public const string cancelAvailable = "Patching.csv";
        
    /// <summary>
    /// The <see cref="FileQueueEditorSerializer"/> used to translate routes into patch options
    /// </summary>
    private readonly FileQueueEditorSerializer translator;

    /// <summary>
    ///Constructs a new <see cref="OptionsManagerEditorSerializer"/>
    /// </summary>
    /// <param name="translator">The <see cref="FileQueueEditorSerializer"/> used to translate routes into patch options</param>
    public OptionsManagerEditorSerializer(FileQueueEditorSerializer translator)
    {
        // Keeps the translator used to turn routes into patch options.
        this.translator = translator;
    }
        
    /// <summary>
    /// Builds the patch options
    /// </summary>
    /// <returns>A list of Patch Options</returns>
    public IEnumerable<SelectionProviderEditorSerializer> PublishSelection()
    {
        
        // Pairs every domain from the lookup with at most one route; a domain with no route maps
        // to null, which the translator exports without a source.
        return translator.DisconnectPage(ProjectQueueEditorSerializer.LoadMenu().ToDictionary(x => x, GetRoute));
    }

    private PRIRORA.RoutingEngine.Route? GetRoute (PRIRORA.SolraLor.Domains.Domain domain)
    {
        // Only the first route to or from the domain is used; any further routes are ignored.
        return PRIRORA.RoutingEngine.RouteDatabase.Instance.GetRoutesToOrFrom (domain.Address).FirstOrDefault();
    }
}
