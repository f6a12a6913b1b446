/*
 * Adapts an enum assigner function so that incoming values are raised as a typed event. Input
 * keeps only values of this enum type and passes them to previousKeywords subscribers; any other
 * value type is dropped without error.
 */
using System;
using AssignerLib = PRIRORA.AssignerLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  internal class ServerEditor<TEnum> :
      AssignerLib.EnumAssignerFunction<TEnum> where TEnum : struct, System.Enum {
        
    // Summary:
    //     Constructor
    public ServerEditor(
        string name, NetworkTypes.AssignerRegularity id, Int32 flags, Int32 options,
        TEnum currentValue, string[] legends)
      : base(name, id, flags, options, currentValue) {
      AddLegends(legends);
    }
    
    // Summary:
    //     Raise the event with the new value if it is an enum value
    protected override void Input(NetworkTypes.ValueEventArgs e) {
      NetworkTypes.EnumValueEventArgs<TEnum> enumArgs
          = e as NetworkTypes.EnumValueEventArgs<TEnum>;
      if (enumArgs != null) {
        // The delegate is copied first, so a subscriber leaving between the null check and the
        // call cannot cause a null invocation.
        Action<TEnum> handler = previousKeywords;
        if (handler != null)
          handler(enumArgs.EnumValue);
      }
}
    public event Action<TEnum> previousKeywords;
  }
}
