/*
 * MEF-exported bootstrap component whose constructor receives the DSP signal router when the
 * container creates it. The constructor registers a DSPIO command level with the interpreter
 * singleton and adds three commands to it: terminal slot assignments, routable-domain queries and
 * a package command. The terminal slot command reuses a base class over the DSP audio slot
 * assignment registries. It exposes optional domain, terminal and slot arguments.
 */
using System.ComponentModel.Composition;
using PRIRORA.DspIO;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace DspIO
{
     [Export(typeof(IServerBootstrapComponent))]
     internal sealed class TreeNodeScopeConditionSet : ServerBootstrapComponent
     {
          [ImportingConstructor]
          private TreeNodeScopeConditionSet(DspSignalRouter router)
          {
               var level = new CmdLevel("DSPIO", "Commands relating to types in the DspIO namespace.");
               // The level joins the interpreter before its commands are added, and the commands
               // are attached to that same level object afterwards.
               Singleton<Interp>.Instance.AddCmd(level);
               var registry = DspIoRegistry.Instance;
               var terminalSlotsCommand = new BookmarkTreeConditionSet();
               level.AddCmd(terminalSlotsCommand.DetachWindow);
               var routablesCommand = new VectorSettingsConditionSet(registry);
               level.AddCmd(routablesCommand.OrderActivity);
               // Only the package command also receives the router; the other two need just the
               // registries.
               var packageCommand = new PackageSetConditionSet(registry, router);
               level.AddCmd(packageCommand.OrderActivity);
          }
     }
     
     internal sealed class BookmarkTreeConditionSet : ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>
     {
          /// <summary>
          /// The base receives the source and dest tables of the audio slot assignment registry,
          /// not those of the I/O registry.
          /// </summary>
          internal BookmarkTreeConditionSet() : base(DspAudioSlotAssignmentRegistry.Sources, DspAudioSlotAssignmentRegistry.Dests) { }
          
          public CmdBase DetachWindow
          {
               get
               {
                    // All three arguments are optional, and the base class's CmdCallback reads
                    // whichever ones are present.
                    return new Cmd("TERMSLOT", "Queries assignments of routable DSP audio sources and dests to terminal slots.", CmdCallback,
                         new OptionalArgument(ActionManagerConditionSet.wrapperLength, "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots."),
                         new OptionalArgument(TerminalNumberArgumentName, "Number of the terminal at the host(s) of interest."),
                         new OptionalArgument(TerminalSlotArgumentName, "Number of the slot at the terminal(s) of interest.")
                    );
               }
          }
     }
}
