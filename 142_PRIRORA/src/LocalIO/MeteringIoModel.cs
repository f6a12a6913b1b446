using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace LocalIO
{
   /// <summary>
   /// A factory, similar to <see cref="AudioIoModel"/>
   /// but with the "Meter" device which is simpler than the others
   /// </summary>
   sealed class MeteringIoModel : DeviceIOCollection
   {
      public const Signals IoSignals = Signals.Audio;
      /// <summary>
      /// Each card carries 16 meter I/Os, each with one component.
      /// </summary>
      public const int MeteringIosPerMadiIoCard = 16;
      public const int ComponentsPerMeteringIo = 1;
      public const int BlockSize = 1;

      private static readonly IoNameGenerator ls_ioModelGenerator = new MeteringIoNameGenerator()
         { ComponentsPerIO = ComponentsPerMeteringIo, IOPerCard = MeteringIosPerMadiIoCard };

      public MeteringIoModel(SubHost subHost)
         : base(subHost, MeteringIoBuilder.Instance)
      {
      }

      // After this object has been constructed, the application calls ApplyNames to name each I/O,
      // optionally prefixed with the name of its card.
      public void ApplyNames(bool meteringIoCardsEnabled)
      {
         ls_ioModelGenerator.ApplyNames(this, meteringIoCardsEnabled);
      }

      sealed class MeteringIoBuilder : DeviceIOBuilder
      {
         public static readonly MeteringIoBuilder Instance = new MeteringIoBuilder();

         MeteringIoBuilder()
         {
         }

         public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
         {
            // Each I/O gets exactly one component, matching ComponentsPerMeteringIo.
            return (ls_ioModelGenerator.GetNames(true)
               .Select((s, i) => CreateIo(ioFamilyProfile, i, s))
               .Select(io => new DeviceIO(io, new[] { CreateComponent(io) })))
               .ToArray();
         }

         static Io CreateIo(IoFamilyProfile net, int id, string name)
         {
            // Io indices are 1-based, so the position in the name list is shifted by one.
            ushort userIndex = (ushort)(id + 1);
            return new Io(net.Slot, userIndex, net.IoStyle, name, IoSignals, (uint)BlockSize);
         }

         // A meter I/O has just a single component.
         static Component CreateComponent(Io network)
         {
            // The only component is number 1 and is named "1".
            return new Component(network, 1, "1", IoSignals, (uint)BlockSize);
         }
      }

      sealed class MeteringIoNameGenerator : IoNameGenerator
      {
         /// <summary>
         /// Numbers restart on every card and are 1-based: with 16 per card, index 17 gives "2".
         /// </summary>
         protected override string GetName(int index) => (index % IOPerCard + 1)
                                                                          .ToString(CultureInfo.InvariantCulture);
      }
   }
}
