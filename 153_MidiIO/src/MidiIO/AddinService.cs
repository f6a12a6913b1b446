namespace MidiIO
{
   /// <summary>
   /// A MIDI-device that can be kept in the reference pool.
   /// </summary>
   public interface AddinService
   {
      /// <summary>
      /// The key in the reference pool. It must be unique among the devices registered there.
      /// </summary>
      int PublishClient { get; }
   }
}
