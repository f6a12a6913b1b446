/*
 * Keeps one component's routes, group numbers, flags, nine double settings and an integer hold
 * behind the filterInitialized lock. Each property setter stores its value and passes it with an
 * even id to ClearStore, OpenToolbox, CheckCondition or NavigatePlugin. AttachAddin packs the
 * whole state into one message for a target, and SortOptions writes each value with a text label
 * under the odd id one above its setter id. There are two input routes, and useSidechain picks
 * which one is the effective route: EditComponent returns it and ReplaceConnection passes it on.
 * The constructor runs CheckProject once to load the defaults.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace AudioEngine {
     /// <summary>
     /// Most members take the lock on the filterInitialized object before they touch state.
     /// RemoveProcess never takes it, and SortOptions takes it only inside its call to
     /// EditComponent.
     /// </summary>
     public sealed class DirectoryList :
          AssemblyTree,
          DirectoryContext,
          GroupProvider{
          public const double nextValues = 99999;
          /// <summary>
          /// Lowest allowed knee. CheckProject starts knee here, and LoadContext raises any smaller
          /// value to it, so knee stays at or above 0.001 except for NaN input.
          /// </summary>
          private const double minKnee = 0.001;
          /// <summary>
          /// True makes sidechainRoute the effective route, and false makes inputRoute the
          /// effective route. Only the constructor and ListEmulator assign it, so CheckProject
          /// resets both routes but keeps this choice.
          /// </summary>
          private bool useSidechain;
          /// <summary>
          /// This is the route for input index 0, and sidechainRoute on the next line is the route
          /// for index 1. Both start at ResourceQueue.syncObjectCache, which DisconnectPath also
          /// returns for any other index.
          /// </summary>
          private int  inputRoute;
          private int  sidechainRoute;
          private bool         inState;
          /// <summary>
          /// Both group numbers start from ExitDatabase. ExitPackage sets writeGroup, and
          /// IncreaseLine sets readGroup.
          /// </summary>
          private uint writeGroup;
          private uint         readGroup;
          private bool   peakMode;
          private double       threshold;
          private double         slope;
          private double depth;
          private double           hysteresis;
          private double  attack;
          private double        release;
          private double   knee;
          private int        hold;
          private bool            filterIn;
          private double      hpfFrequency;
          private double      lpfFrequency;
 
          /// <summary>
          /// Gives the base a single ContextScope built from 16 and the instance, clears
          /// useSidechain, and then runs CheckProject. useSidechain has to be set here because
          /// CheckProject never assigns it.
          /// </summary>
          public DirectoryList(ComponentSerializer owner, int instance) :
               base(owner, instance, new List<ContextScope>() { new ContextScope(16, instance) }) {
               useSidechain = false;
               CheckProject();
          }

          /// <summary>
          /// Restores defaults by assigning fields directly, so nothing is passed on under any id
          /// and no lock is taken. Values reach the outside again only through a setter,
          /// ReplaceConnection, AttachAddin or SortOptions.
          /// </summary>
          public override void CheckProject() { 
               inputRoute = ResourceQueue.syncObjectCache;
               sidechainRoute = ResourceQueue.syncObjectCache;
               inState = false;
               readGroup = (uint)ExitDatabase;
               writeGroup = (uint)ExitDatabase;
               peakMode = false;
               threshold = 0;
               slope = -19;
               depth = 0;
               // This is ln(10) × 0.15, which is about 2.3026 × 0.15 ≈ 0.3454.
               hysteresis = Math.Log(10) * 0.15; 
               attack = 0;
               release = 0;
               knee = minKnee;
               hold = 0;
               filterIn = false;
               // Both filter frequencies start at 1, and SortOptions labels them as normalised
               // frequencies.
               hpfFrequency = 1;
               lpfFrequency = 1;
          }

          /// <summary>
          /// Builds one message from PrintStub(4500, 128), writes the state field by field and
          /// hands the message to target.RemoveResource with false. The writers are called in a
          /// fixed sequence, so adding, removing or reordering one changes the sequence any reader
          /// of the message sees.
          /// </summary>
          public override void AttachAddin(ComponentSerializer target) { 
               ImageHelper message;
               bool        lockTaken = false;
               Object      syncRoot  = null;
 
               try {
                    // The object is captured in syncRoot and lockTaken is passed by ref, so
                    // finally releases exactly the object that was locked, and only if the lock
                    // was really taken. Every member below repeats this pattern. Monitor is
                    // re-entrant, so nested calls such as ListEmulator to ReplaceConnection to
                    // EditComponent can take the lock again on the same thread.
                    Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
 
                    message = ImageHelper.PrintStub(4500, 128);
                    message.ExitActivator(ExitDatabase);
                    message.UncheckMethod(firstName);
                    message.UncheckMethod(inState);
                    message.ExitActivator(inputRoute);
                    // Writes the effective route from EditComponent rather than sidechainRoute, so
                    // this slot holds inputRoute or sidechainRoute depending on useSidechain.
                    // useSidechain itself is not written.
                    message.ExitActivator(EditComponent());
                    // readGroup is written before writeGroup here, while SortOptions writes
                    // writeGroup first.
                    message.InsertSymbol(readGroup);
                    message.InsertSymbol(writeGroup);
                    message.UncheckMethod(peakMode);
                    // Each double is narrowed to float for the message, so the stored field keeps
                    // more precision than what is written. For example, 0.1 becomes about
                    // 0.100000001.
                    message.NavigateDialog((float)threshold);
                    message.NavigateDialog((float)slope);
                    message.NavigateDialog((float)depth);
                    message.NavigateDialog((float)hysteresis);
                    message.NavigateDialog((float)attack);
                    message.NavigateDialog((float)release);
                    message.NavigateDialog((float)knee);
                    message.NavigateDialog((float)hpfFrequency);
                    message.NavigateDialog((float)lpfFrequency);
                    message.ExitActivator(hold);
                    message.UncheckMethod(filterIn);

                    target.RemoveResource(message, false);
               }
               finally {
                    if(lockTaken) {
                         Monitor.Exit(syncRoot);
                    }
               }
          }
          
          /// <summary>
          /// Constant 2. SelectEditor and DisconnectPath accept input indices 0 and 1.
          /// </summary>
          public override int RemoveCondition {
               get {
                    return 2;
               }
          }
    
          public override int CheckFunction {
               get {
                    return 2;
               }
          }
          
          /// <summary>
          /// Returns the effective route under the lock: sidechainRoute when useSidechain is true,
          /// otherwise inputRoute. Callers that already hold the lock can call it because Monitor
          /// is re-entrant.
          /// </summary>
          private int EditComponent() { 
               bool   lockTaken = false;
               Object syncRoot  = null;
               int    ret;

               try {
                    Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);

                    ret = useSidechain ? sidechainRoute : inputRoute; 
               }
               finally {
                    if(lockTaken) {
                         Monitor.Exit(syncRoot);
                    }
               }

               return ret;
          }
          
          /// <summary>
          /// Passes the effective route to ClearStore under id 4508. ListEmulator calls this on
          /// every toggle. SelectEditor calls it only when the route that changed is the one in
          /// effect.
          /// </summary>
          private void ReplaceConnection() {
               bool   lockTaken = false;
               Object syncRoot  = null;

               try {
                    Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                    ClearStore(4508, EditComponent());
               }
               finally {
                    if(lockTaken) {
                         Monitor.Exit(syncRoot);
                    }
               }
          }

          /// <summary>
          /// Sets useSidechain and always passes the effective route again, even when the value is
          /// unchanged. Example: with inputRoute 3 and sidechainRoute 7, ListEmulator(true) passes
          /// 7 under 4508, and a later ListEmulator(false) passes 3.
          /// </summary>
          public void ListEmulator(bool enabled) { 
               bool   lockTaken = false;
               Object syncRoot  = null;

               try {
                    Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                    useSidechain = enabled;
                    ReplaceConnection();
               }
               finally {
                    if(lockTaken) {
                         Monitor.Exit(syncRoot);
                    }
               }
          }
    
          /// <summary>
          /// Index 0 stores inputRoute and always passes it under 4506. Index 1 stores
          /// sidechainRoute and has no id of its own. In both cases 4508 is passed again only if
          /// the changed route is the effective one, and any other index changes nothing. Example:
          /// with useSidechain true, SelectEditor(0, 5) passes only 4506 with 5, because the
          /// effective route is still sidechainRoute.
          /// </summary>
          public override void SelectEditor(int input, int route) { 
               bool   lockTaken = false;
               Object syncRoot  = null;

               try {
                    Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                    if(input == 0) { 
                         inputRoute = route;
                         ClearStore(4506, inputRoute);
                         if (!useSidechain) {
                              ReplaceConnection();
                         }
                    }else if(input == 1) {
                         sidechainRoute = route;
                         if (useSidechain) {
                              ReplaceConnection();
                         }
                    }
               }
               finally {
                    if(lockTaken) {
                         Monitor.Exit(syncRoot);
                    }
               }
          }
    
          /// <summary>
          /// Reads the stored route for index 0 or 1 under the lock. Any other index returns
          /// ResourceQueue.syncObjectCache, the same value CheckProject uses to reset a route.
          /// </summary>
          public override int DisconnectPath(int input) { 
               bool   lockTaken = false;
               Object syncRoot  = null;
               int    ret;

               try {
                    Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
 
                    if(input == 0) {
                         ret = inputRoute;
                    }else if(input == 1) {
                         ret = sidechainRoute;
                    }else {
                         ret = ResourceQueue.syncObjectCache; 
                    }
               }
               finally {
                    if(lockTaken) {
                         Monitor.Exit(syncRoot);
                    }
               }

               return ret;
          }
    
          /// <summary>
          /// Takes no lock and reads no fields. Index 1 maps to ResourceQueue.filterMap, and every
          /// other index, including negative ones and values above 1, maps to ResourceQueue.pathID.
          /// ExitDatabase is added in both cases.
          /// </summary>
          public override int RemoveProcess(int input) { 
               int ret;

               if(input == 1) {
                    ret = ResourceQueue.filterMap;
               }else {
                    ret = ResourceQueue.pathID; 
               }

               return ret + ExitDatabase;
          }
          /// <summary>
          /// Every write-only property from here on follows one shape: take the lock, store the
          /// value, then pass it under its own even id, which SortOptions reports under that id
          /// plus one. For example, inState is passed on 4504 and reported on 4505.
          /// </summary>
          public bool FormatForm {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         inState = value;
                         OpenToolbox(4504, inState);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          /// <summary>
          /// Feeds readGroup on 4510, while ExitPackage below feeds writeGroup on 4512. Both pass a
          /// uint through NavigatePlugin.
          /// </summary>
          public uint IncreaseLine {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         readGroup = value;
                         NavigatePlugin(4510, readGroup);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public uint ExitPackage {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         writeGroup = value;
                         NavigatePlugin(4512, writeGroup);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          }

          public bool ResolveAssistant {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         peakMode = value;
                         OpenToolbox(4528, peakMode);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public double CleanGroup {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         threshold = value;
                         // The double is stored at full precision but passed as a float, as in
                         // every double setter in this class.
                         CheckCondition(4514, (float)threshold);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
          public double SortTeltanex {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         slope = value;
                         CheckCondition(4516, (float)slope);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
          public double ReduceOutline {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         depth = value;
                         CheckCondition(4518, (float)depth);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
          public double SplitRegistry {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         hysteresis = value;
                         CheckCondition(4520, (float)hysteresis);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 

          public double FindComponent {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         attack = value;
                         CheckCondition(4524, (float)attack);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public double HideToolbar {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         release = value;
                         CheckCondition(4526, (float)release);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public double LoadContext {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         // Clamps to minKnee before storing and passing the value on, so 0 or -2
                         // becomes 0.001 and 0.5 passes unchanged. A NaN passes through because
                         // Math.Max returns NaN when an argument is NaN.
                         knee = Math.Max(minKnee,value);
                         CheckCondition(4530, (float)knee);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public int ViewProject {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         hold = value;
                         // hold is an integer, so it goes through ClearStore like the routes
                         // rather than through CheckCondition.
                         ClearStore(4522, hold);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public bool SearchNode {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         filterIn = value;
                         OpenToolbox(4536, filterIn);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 

          public double UncheckWindow {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         hpfFrequency = value;
                         CheckCondition(4532, (float)hpfFrequency);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          }

          public double ToggleTextFile {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         lpfFrequency = value;
                         CheckCondition(4534, (float)lpfFrequency);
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
          /// Writes each parameter with an odd id and a text label, for example 4515 for threshold
          /// next to its setter id 4514. The calls are chained with &amp;&amp;, so the first false
          /// return skips every later write and the method returns false.
          /// </summary>
          public override bool SortOptions(FormSite site) {
               bool ok = JoinLine(site, 4505, "rack gate inState", inState);
               
               ok = ok && RebuildTemplate(site, 4507, "rack gate input route", inputRoute);
               // The entry labelled sidechain route holds the effective route from EditComponent,
               // so it equals inputRoute while useSidechain is false.
               ok = ok && RebuildTemplate(site, 4509, "rack gate sidechain route", EditComponent());
               // writeGroup (4513) is written before readGroup (4511), out of numeric order.
               ok = ok && DisposeOptions(site, 4513, "rack gate gain write group", writeGroup);
               ok = ok && DisposeOptions(site, 4511, "rack gate gain read group", readGroup);
               ok = ok && JoinLine(site, 4529, "rack gate peakMode", peakMode);

               ok = ok && CopyCommand(site, 4515, "rack gate threshold", (float)threshold);
               ok = ok && CopyCommand(site, 4517, "rack gate slope", (float)slope);
               ok = ok && CopyCommand(site, 4519, "rack gate depth", (float)depth);
               ok = ok && CopyCommand(site, 4521, "rack gate hyst", (float)hysteresis);
               ok = ok && CopyCommand(site, 4525, "rack gate attack", (float)attack);
               ok = ok && CopyCommand(site, 4527, "rack gate release", (float)release);
               ok = ok && CopyCommand(site, 4531, "rack gate knee", (float)knee);
               ok = ok && RebuildTemplate(site, 4523, "rack gate hold", hold);
               ok = ok && CopyCommand(site, 4533, "rack gate HPF normalised frequency", (float)hpfFrequency);
               ok = ok && CopyCommand(site, 4535, "rack gate LPF normalised frequency", (float)lpfFrequency);

               return ok && JoinLine(site, 4537, "rack gate filt in", filterIn);
          }
          #endregion
     }
}
