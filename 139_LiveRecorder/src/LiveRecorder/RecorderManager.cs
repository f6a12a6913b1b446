/*
 * Owns at most one Recorder for a host id and guards its creation, teardown and renaming with a
 * single lock. SetIO creates the recorder on the first call and ignores later calls until Disable
 * disposes it and clears the slot, after which SetIO can create a new one. The last name passed to
 * SetName is remembered, so a recorder created later starts with it. Dispose with disposing true
 * runs Disable before the base cleanup.
 */
namespace LiveRecorder
{
   using PRIRORA.IODevice;
   using PRIRORA.RehearseMode;
   using PRIRORA.UtilsLib;
   using PRIRORA.NetworkTypes.IODevice;

   internal class RecorderManager : HardwareObject
   {
      private Recorder _recorder;
      private readonly object syncObject = new object();
      private readonly RecorderHostId recorderHostId;

      private string name = string.Empty;

      public RecorderManager(RecorderHostId recorderHostId)
      {
         PriroraAssert.Assert(
             recorderHostId != null, "recorderHostId is null.");
         this.recorderHostId = recorderHostId;
      }

      public Recorder Recorder
      {
         get { return _recorder; }
         private set { _recorder = value; }
      }

      public void SetIO(IProvidesRecorderIO ioProvider)
      {
         PriroraAssert.Assert(ioProvider != null, "ioProvider is null.");

         lock(syncObject)
         {
            if(Recorder != null)
            {
               return;
            }

            Recorder = new Recorder(ioProvider, recorderHostId);
            Recorder.Name = this.name;
         }
      }

      public void Disable()
      {
         lock(syncObject)
         {
            if(Recorder == null)
            {
               return;
            }

            Recorder.Dispose();
            Recorder = null;
         }
      }

      public void SetName(string name)
      {
         PriroraAssert.Assert(name != null, "name is null.");

         // Stored outside the lock; the lock only serializes applying the name to a live recorder.
         this.name = name;

         lock(syncObject)
         {
            if(Recorder != null)
            {
               Recorder.Name = this.name;
            }
         }
      }

      protected override void Dispose(bool disposing)
      {
         try
         {
            if(disposing)
            {
               // Runs only for explicit disposal, so a live recorder is released through the same
               // locked path as Disable.
               this.Disable();
            }
         }
         finally
         {
            base.Dispose(disposing);
         }
      }
   }
}
