/*
 * Holds the two device collections for MIDI routing: an input collection exposed as SortPlugin and
 * an output collection exposed as UncheckAction. It registers with the base under Signals.MidiIO,
 * and NetworkQueue looks up route endpoints in these collections.
 */
#region Using Directives

using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;

#endregion Using Directives

namespace MidiIO
{
   /// <summary>
   /// Contains the collections of MIDI input-devices and MIDI output-devices.
   /// </summary>
   public class ContextInvoker : DockingPaneDictionaryAspectToken<OptionsLoader, PageInvoker>
   {
      #region Constructors

      public ContextInvoker()
         : base(Signals.MidiIO)
      {
      }

      #endregion

      #region Instance Variables

      /// <summary>
      /// Both collections are created with the object and never replaced, so every read of the
      /// properties returns the same instance.
      /// </summary>
      private readonly ProcessServiceAspectToken<OptionsLoader> _MidiInputDevices  = new ProcessServiceAspectToken<OptionsLoader>();
      private readonly ProcessServiceAspectToken<PageInvoker> _MidiOutputDevices = new ProcessServiceAspectToken<PageInvoker>();

      #endregion

      #region Properties

      #region Public Properties

      #region MidiInputDevices

      public override ProcessServiceAspectToken<OptionsLoader> SortPlugin
      {
         get { return _MidiInputDevices; }
      }

      #endregion

      #region MidiOutputDevices

      public override ProcessServiceAspectToken<PageInvoker> UncheckAction
      {
         get { return _MidiOutputDevices; }
      }

      #endregion

      #endregion

      #endregion
   }
}
