using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
   /// <summary>
   /// A display-only text of the current format's name, its display name or its short display
   /// name; operator input is ignored.
   /// </summary>
   internal class VectorLayout : AssignerFunction
   {
      public enum PluginFactory
      {
         nameToken, // the short display name
         reasonCount // the display name
      }

      public VectorLayout ( string name, AssignerRegularity regularity, int index,
                            int subIndex, PluginFactory nameKind, GroupStack functions )
         : base(name, regularity, index, subIndex,
                DisplayAs.DisplayAsString, new TextValueEventArgs(""))
      {
         AddLegends ( legends );
         this.nameKind = nameKind;
         this.functions = functions;
      }
      private static readonly string[] legends = new string[]
                                                                  {
                                                                     "Fmt", "Format"
                                                                  };
      protected override void Input(ValueEventArgs e)
      {
         
      }
      /// <summary>
      /// Sends the current format's name; with no format, empty text.
      /// </summary>
      public void CleanAspect()
      {
         var format = functions.DeployCommand;
         SendToDisplays(new TextValueEventArgs(format == null
                                                  ? ""
                                                  : nameKind == PluginFactory.nameToken
                                                       ? format.ShortDisplayName
                                                       : format.DisplayName));
      }
      private readonly PluginFactory nameKind;
      private readonly GroupStack functions;
   }
}
