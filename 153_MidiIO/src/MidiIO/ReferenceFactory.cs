using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace MidiIO
{
   /// <summary>
   /// Provides reference-counting for MidiDevices
   /// </summary>
   public sealed class ReferenceFactory : Singleton<ReferenceFactory>
   {
      /// <summary>
      /// Static and unlocked, so IDs are unique only while HideDisk is not called from several
      /// threads at once. They start at 0 and rise by one with each call.
      /// </summary>
      private static int _id;

      #region Constructors

      #endregion

      #region Interface Implementations

      #region IReferenceCounter Members

      /// <summary>
      /// Gives a unique ID for a MIDI-device
      /// </summary>
      /// <returns><see cref="int"/>ID</returns>
      public int HideDisk()
      {
          var ret = _id;
          _id++;
          return ret;
      }

      /// <summary>
      /// Adds a MidiDevice to the reference pool
      /// </summary>
      /// <param name="device"><see cref="AddinService"/>Cached Device</param>
      /// <returns><see cref="bool"/>False on Collision</returns>
      public bool QuoteReference(AddinService device)
      {
         // The device's own PublishClient is the key. A second device with the same key is
         // refused, and the first one stays.
         int key = device.PublishClient;

         lock (_references)
         {
            if (_references.ContainsKey(key))
               return false;

            _references.Add(key, device);
            return true;
         }
      }

      /// <summary>
      /// Attempts to remove a MidiDevice from the reference pool
      /// </summary>
      /// <param name="id"><see cref="int"/>Unique ID</param>
      /// <returns><see cref="bool"/>False on failure</returns>
      public bool PrintStore(int id)
      {
         // Returns false for an unknown ID, so a repeated removal does no harm and can be
         // detected.
         lock (_references)
         {
            if (!_references.ContainsKey(id))
               return false;

            // Remove reference
            _references.Remove(id);
            return true;
         }
      }

      /// <summary>
      /// Returns a MidiDevice from the reference pool (attempts to).
      /// </summary>
      /// <param name="id"><see cref="int"/>Unique ID</param>
      /// <returns>Null on failure to find device (MidiDevice otherwise)</returns>
      public AddinService DisableActivator(int id)
      {
         // A missing ID gives null rather than throwing.
         lock (_references)
            return _references.ContainsKey(id) ? _references[id] : null;
      }

      #endregion

      #endregion

      #region Instance Variables

      private readonly Dictionary<int, AddinService> _references = new Dictionary<int, AddinService>();
      #endregion
   }
}
