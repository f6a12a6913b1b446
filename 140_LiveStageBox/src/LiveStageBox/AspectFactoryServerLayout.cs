/*
 * Defines a sealed stage-box driver that gives its base class a static Configuration, from which
 * the base constructor builds the router card, and then calls EditMemory. Settings builds a new
 * D3232Settings on each read, fills the shared fields through EnableAssistant and copies the
 * router card's input and output lists into arrays. The audio bulk I/O object exists only once
 * BuildAndRegisterIO has run, so BulkDeviceIO returns null before then. The same static
 * configuration is the key that maps a detected rack back to this type.
 */
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Head;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RouterCard.Midi;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using IOCard;

namespace LiveStageBox
{
  [DeviceClassification("Live I/O D 32.32", true)]
  internal sealed class AspectFactoryServerLayout : ContextServiceServerLayout
  {
    private PluginTypeServerLayout bulkDeviceIO;

    /// <summary>
    /// Both arguments are the same keyword value. This instance goes to the base constructor and is
    /// also a key in the factory's supported-configurations dictionary, so changing it changes
    /// which memory images resolve to this class.
    /// </summary>
    public static readonly Configuration captionLengthAndsyncObjectCache = new Configuration(
      OptionsLoaderServerLayout.firstKeywords,
      OptionsLoaderServerLayout.firstKeywords);

    internal AspectFactoryServerLayout(RegistryScopeServerLayout owner, ushort index)
      : base(owner, index, captionLengthAndsyncObjectCache)
    {
      // Runs after the base constructor has finished, so the router card and ReaderWriter already
      // exist here.
      EditMemory();
    }

    public override DeviceSettings Settings
    {
      get
      {
        var settings = new D3232Settings();
        EnableAssistant(settings);

        // ToArray takes a snapshot, so a settings object does not follow later changes on the
        // router card.
        settings.RensaviaInputs = DockingPaneQueueServerLayout.CloseFunction(DisableTemplate).ToArray();
        settings.RensaviaOutputs = DockingPaneQueueServerLayout.ExitPlugin(DisableTemplate).ToArray();

        return settings;
      }
    }

    protected override PluginTypeServerLayout BulkDeviceIO
    {
      get { return bulkDeviceIO; }
    }

    /// <summary>
    /// The base registers GPIO and MIDI first; audio is then built with 16 inputs and 16 outputs,
    /// and its enumerators are handed to the router card to bind the RENSAVIA I/O.
    /// </summary>
    protected override void BuildAndRegisterIO(Host netHost)
    {
      base.BuildAndRegisterIO(netHost);

      SelectStore(netHost);
      // Must come after SelectStore, which assigns the BulkIOSubHost this constructor reads.
      bulkDeviceIO = new PluginTypeServerLayout(BulkIOSubHost, 16, 16, Signals.Audio, 2);
      BatchBuildActivity(bulkDeviceIO, true);

      DisableTemplate.BuildRensaviaIO(
        bulkDeviceIO.NavigateDialog.GetEnumerator(),
        bulkDeviceIO.CopyEmulator.GetEnumerator());
    }

  }
}
