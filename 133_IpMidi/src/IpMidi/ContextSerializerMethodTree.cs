 /*
  * Turns an IO family profile into device IO entries, one for each value produced by
  * AssignerRegularityHelper.AllRegulars for the combined linear, non-linear, unicast and multicast
  * set. ProfileScope captures the profile so that its BuildForRegular method can be handed to
  * Select as the per-value builder. Each entry gets an Io numbered and named after its value and
  * exactly one Component numbered 1.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;

 using PRIRORA.IODevice;
 using PRIRORA.SolraLor;
 using PRIRORA.SolraLor.Domains;
 using PRIRORA.NetworkTypes;

 namespace IpMidi
 {
   class ContextSerializerMethodTree : DeviceIOBuilder
   {
     public const int captionEnabledAndpreviousLine = int.MaxValue;

     private const int ComponentIndex = 1;

     public ContextSerializerMethodTree()
     {
     }

     public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
     {
       ContextSerializerMethodTree.ProfileScope scope = new ContextSerializerMethodTree.ProfileScope();
       scope.profile = ioFamilyProfile;
       // The array keeps the order of AllRegulars and has one entry per value; ToArray runs the
       // projection right away, while the captured profile is current.
       return Enumerable.ToArray<DeviceIO>(Enumerable.Select<int, DeviceIO>((IEnumerable<int>) AssignerRegularityHelper.AllRegulars(AssignerRegularity.Both_Linear_or_NonLinear_Unicast_or_Multicast), new Func<int, DeviceIO>(scope.BuildForRegular)));
     }

     private sealed class ProfileScope
     {
         public IoFamilyProfile profile;

         public ProfileScope()
         {
         }

         internal DeviceIO BuildForRegular(int regular)
         {
             // The cast to ushort keeps only the low 16 bits, so a value above 65535 wraps in the
             // number while the name still shows the full decimal text.
             Io io = new Io(this.profile.Slot, (ushort) regular, this.profile.IoStyle, regular.ToString(), Signals.Priority, 2147483647U);
             Component component = new Component(io, (ushort) 1, (1).ToString(), Signals.Priority, 2147483647U);
             return new DeviceIO(io, new Component[1] { component });
         }
     }
   }
 }
