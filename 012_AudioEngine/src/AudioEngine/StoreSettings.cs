/*
 * Holds the settings reported under the label Ping Pong Delay behind the filterInitialized lock.
 * These are two input routes kept in the inherited timerInstance array, an on flag, five float
 * values and a flip flag. Each setter stores its value and passes it with an even id, AttachAddin
 * packs everything into one message, and SortOptions reports each value under the odd id one
 * above. CheckProject resets routes and values without passing anything on.
 */
using System;
using System.Threading;

namespace AudioEngine {
     /// <summary>
     /// Derives from MemoryManager rather than AssemblyTree and keeps its two routes in the
     /// inherited timerInstance array.
     /// </summary>
     public sealed class StoreSettings : MemoryManager,
          DirectoryContext {
          /// <summary>
          /// The only id held in a named constant; the other setters use literal ids.
          /// </summary>
          private const int inStateId           = 6604;
 
          private bool         inState;
          private float        mix;
          private float        delayTime;
          private float        delayOffset;
          private float        feedback;
          private float        width;
          private bool         lrFlip;
 
          /// <summary>
          /// Passes 6606 and ResourceQueue.managerInitialized to the base, then applies the
          /// defaults. SortOptions reports both routes under 6607, one above 6606.
          /// </summary>
          public StoreSettings(ComponentSerializer owner, int instance) :
               base(owner, instance, 6606, ResourceQueue.managerInitialized) {
               CheckProject();
          }

          /// <summary>
          /// Writes timerInstance slots 0 and 1, so the array must already have at least two slots
          /// when the constructor calls this method.
          /// </summary>
          public override void CheckProject() { 
               timerInstance[0] = ResourceQueue.syncObjectCache;
               timerInstance[1] = ResourceQueue.syncObjectCache;

               inState = false;
               mix = 0;
               delayTime = 0;
               delayOffset = 0;
               feedback = 0;
               width = 0;
               lrFlip = false;
          }

          /// <summary>
          /// Message 6600 places both routes between inState and the floats, left before right. The
          /// order of the writes fixes the sequence in the message.
          /// </summary>
          public override void AttachAddin(ComponentSerializer target) { 
               ImageHelper message;
               bool        lockTaken = false;
               Object      syncRoot  = null;
 
               try {
                    Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
 
                    message = ImageHelper.PrintStub(6600, 128);
                    message.ExitActivator(ExitDatabase);
                    message.UncheckMethod(firstName);
                    message.UncheckMethod(inState);
                    message.ExitActivator(timerInstance[0]);
                    message.ExitActivator(timerInstance[1]);
                    message.NavigateDialog(mix);
                    message.NavigateDialog(delayTime);
                    message.NavigateDialog(delayOffset);
                    message.NavigateDialog(feedback);
                    message.NavigateDialog(width);
                    message.UncheckMethod(lrFlip);

                    target.RemoveResource(message, false);
               }
               finally {
                    if(lockTaken) {
                         Monitor.Exit(syncRoot);
                    }
               }
          }
    
          public bool FormatForm {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         inState = value;
                         OpenToolbox(inStateId, inState);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          /// <summary>
          /// Float values are passed unchanged to CheckCondition once they are stored under the
          /// lock.
          /// </summary>
          public float CloneClient {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         mix = value;
                         CheckCondition(6608, mix);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 

          public float OpenBuilder {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         delayTime = value;
                         CheckCondition(6610, delayTime);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
   
          /// <summary>
          /// delayOffset uses 6614, and feedback below uses 6612, so setter order is not id order.
          /// SortOptions keeps the same pairing with 6615 and 6613.
          /// </summary>
          public float UpdateEmulator {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         delayOffset = value;
                         CheckCondition(6614, delayOffset);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public float ChangeEditor {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         feedback = value;
                         CheckCondition(6612, feedback);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public float LoadResource {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         width = value;
                         CheckCondition(6616, width);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public bool ReplaceLine {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         lrFlip = value;
                         OpenToolbox(6618, lrFlip);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
          #region Framework   
          /// <summary>
          /// Chains the writes with &amp;&amp;, so the first false return stops the rest. Both
          /// routes share id 6607 and are told apart by the index pair: 0, 0 for inputL and 1, 1
          /// for inputR.
          /// </summary>
          public override bool SortOptions(FormSite site) {
               bool ok = JoinLine(site, 6603, "Ping Pong Delay used", firstName);
               
               ok = ok && JoinLine(site, 6605, "Ping Pong Delay inState", inState);
               ok = ok && BuildFile(site, 6607, "Ping Pong Delay inputL", 0, 0, timerInstance[0]);
               ok = ok && BuildFile(site, 6607, "Ping Pong Delay inputR", 1, 1, timerInstance[1]);
               ok = ok && CopyCommand(site, 6609, "Ping Pong mix", mix);
               ok = ok && CopyCommand(site, 6611, "Ping Pong delayTime", delayTime);
               ok = ok && CopyCommand(site, 6615, "Ping Pong delayOffset", delayOffset);
               ok = ok && CopyCommand(site, 6613, "Ping Pong feedback", feedback);
               ok = ok && CopyCommand(site, 6617, "Ping Pong width", width);
               
               return ok && JoinLine(site, 6619, "Ping Pong Delay lrFlip", lrFlip);
          }
          #endregion
     }
}
