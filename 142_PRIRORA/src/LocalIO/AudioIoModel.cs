/*
 * Describes the audio I/Os of a device as a collection in which every I/O carries audio signals in
 * blocks of one and has two components, with four I/Os per card. One shared name generator
 * supplies the names. BuildDeviceIO makes one I/O per generated name, always with the card prefix.
 * ApplyNames can later rewrite those names with or without the prefix, so it has to run after
 * construction.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace LocalIO
{
   [SuppressMessage("Sonar", "Refactor this anonymous method to a named static method", Justification = "Does not have a closure.")]
   [SuppressMessage("Sonar", "S2062: Use 'string.IsNullOrEmpty' in the predicate instead to verify the length before doing a string comparison",
      Justification = "This is a warning for non-CLR IEnumerable")]
   sealed class AudioIoModel : DeviceIOCollection
   {
      public const Signals IoSignals = Signals.Audio;
      public const int AudioIosPerMadiIoCard = 4;
      public const int ComponentsPerAudioIo = 2;
      public const int BlockSize = 1;

      private static readonly IoNameGenerator s_ioModelGenerator = new AudioIoNameGenerator
         { ComponentsPerIO = ComponentsPerAudioIo, IOPerCard = AudioIosPerMadiIoCard };

      private static readonly ILabelsComponents ls_audioComponentLabeller = new RensaviaComponentLabeller();

      public AudioIoModel(SubHost subHost)
         : base(subHost, AudioIoBuilder.Instance)
      {
      }

      // After this object has been constructed, the application calls ApplyNames to name each I/O,
      // optionally prefixed with the name of its card.
      public void ApplyNames(bool audioIoCardsEnabled) => s_ioModelGenerator.ApplyNames(this, audioIoCardsEnabled);

      /// <summary>
      /// Gives the first of the two component numbers for a zero-based I/O index, restarting on
      /// each card. For example, index 5 gives 5 % 4 = 1, then 1 * 2 + 1 = 3, so the I/O covers
      /// components 3 and 4.
      /// </summary>
      static int FirstComponentNumber(int n) => (n % AudioIosPerMadiIoCard) * ComponentsPerAudioIo + 1;

      private sealed class AudioIoNameGenerator : IoNameGenerator
      {
         protected override string GetName(int index)
         {
            int n = FirstComponentNumber(index);
            // Index 5 yields "3/4" and index 0 yields "1/2".
            return $"{n}/{n + 1}";
         }
      }

      sealed class AudioIoBuilder : DeviceIOBuilder
      {
         public static readonly AudioIoBuilder Instance = new AudioIoBuilder();

         AudioIoBuilder()
         {
         }

         public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
         {
            // The position of each name in the generated sequence becomes that I/O's id, so the
            // order of the names fixes the order of the I/Os.
            return (s_ioModelGenerator.GetNames(true)
               .Select((s, i) => CreateIo(ioFamilyProfile, i, s))
               .Select(io => new DeviceIO(io, CreateComponents(io))))
               .ToArray();
         }

         static Io CreateIo(IoFamilyProfile net, int id, string name)
         {
            // I/O indices are one-based, so id 0 becomes index 1.
            ushort userIndex = (ushort)(id + 1);
            return new Io(net.Slot, userIndex, net.IoStyle, name, IoSignals, (uint)BlockSize);
         }

         static Component[] CreateComponents(Io network)
         {
            // Undoes the one-based shift from CreateIo so the component labels line up with the
            // name "n/n+1" that GetName produced for the same index.
            int devNum = network.Index - 1;
            int first = FirstComponentNumber(devNum);
            return Enumerable.Range(0, 2)
               .Select(n => new
               {
                  componentNumber = (ushort)(n + 1),
                  name = ls_audioComponentLabeller.GetShortLabel(first + n)
               })
               .Select(i => new Component(network, i.componentNumber, i.name, IoSignals, (uint)BlockSize))
               .ToArray();
         }
      }
   }
}
