/*
 * Holds a second component's state behind the filterInitialized lock: one input route, an on flag,
 * a sample rate, two weightings and calibration settings. Each setter stores its value and passes
 * it under an even id, using a call that depends on the value type: ClearStore for ints,
 * OpenToolbox for bools, CheckCondition for floats and ClearNetwork for the double sample rate.
 * AttachAddin packs the full state into one message, and SortOptions reports each value under the
 * odd id one above. The constructor fixes inputRouteId and processBase before CheckProject sets
 * the defaults.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace AudioEngine {
     /// <summary>
     /// The class is not sealed, but CheckProject is sealed, so a subclass cannot replace the reset
     /// that the constructor runs.
     /// </summary>
     public class MemoryProvider : AssemblyTree,
          DirectoryContext,
          ClientOptions {
          /// <summary>
          /// CheckProject writes this as the starting sampleRate, and it stays until UpdateMethod
          /// stores another value.
          /// </summary>
          public const double idSet      = 99999;
          private int  inputRoute;
          private bool         inState;
          private double       sampleRate;
          private int      timeWeighting;
          private int frequencyWeighting;
          private int       calibrationMode;
          private bool       autoCalibration;
          private float         autoCalibrationLevel;
          private float                    micSensitivity;
          private float     sensitivityCalibrationGain;
          /// <summary>
          /// Both readonly values are assigned in the constructor before CheckProject runs. One is
          /// the id used when the route changes, and the other is the base for RemoveProcess.
          /// </summary>
          private readonly int  inputRouteId;
          private readonly int processBase;
 
          /// <summary>
          /// Gives the base two ContextScopes, built from 12 and 13 with the same instance. It then
          /// sets the readonly values and only after that calls CheckProject.
          /// </summary>
          public MemoryProvider(ComponentSerializer owner, int instance) :
               base(owner, instance, new List<ContextScope>(2) { new ContextScope(12, instance), new ContextScope(13, instance) }) {
               inputRouteId = 4106;
               processBase = ResourceQueue.parentColor;
               CheckProject();
          }
 
          /// <summary>
          /// Restores defaults by direct assignment, passing nothing on and taking no lock.
          /// </summary>
          public sealed override void CheckProject() { 
               inputRoute = ResourceQueue.syncObjectCache;
               inState = false;
               sampleRate = idSet;
               timeWeighting = 0;
               frequencyWeighting = 0;
               calibrationMode = 0;
               autoCalibration = false;
               // The three calibration floats all start at 1, and sampleRate above starts at 99999
               // from idSet.
               autoCalibrationLevel = 1;
               micSensitivity = 1;
               sensitivityCalibrationGain = 1;
          }
 
          /// <summary>
          /// Builds one message from PrintStub(4100, 128), writes the values in a fixed sequence
          /// and hands the message to target.RemoveResource with false. Changing that sequence
          /// changes what any reader of the message finds at each place.
          /// </summary>
          public override void AttachAddin(ComponentSerializer target) { 
               ImageHelper message;
               bool        lockTaken = false;
               Object      syncRoot  = null;
 
               try {
                    Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
 
                    message = ImageHelper.PrintStub(4100, 128);
                    message.ExitActivator(ExitDatabase);
                    message.UncheckMethod(firstName);
                    message.ExitActivator(inputRoute);
                    message.UncheckMethod(inState);
                    // sampleRate goes through UpdateDisk as a double. The calibration values below
                    // are already floats and need no cast.
                    message.UpdateDisk(sampleRate);
                    message.ExitActivator(timeWeighting);
                    message.ExitActivator(frequencyWeighting);
                    message.ExitActivator(calibrationMode);
                    message.UncheckMethod(autoCalibration);
                    message.NavigateDialog(autoCalibrationLevel);
                    message.NavigateDialog(micSensitivity);
                    message.NavigateDialog(sensitivityCalibrationGain);
 
                    target.RemoveResource(message, false);
               }
               finally {
                    if(lockTaken) {
                         Monitor.Exit(syncRoot);
                    }
               }
          }
    
          /// <summary>
          /// Constant 1. SelectEditor and DisconnectPath below ignore the index they receive.
          /// </summary>
          public override int RemoveCondition {
               get {
                    return 1;
               }
          }
    
          public override int CheckFunction {
               get {
                    return 1;
               }
          }
    
          /// <summary>
          /// Any input index sets the single inputRoute and passes it under inputRouteId (4106).
          /// There is no second route and no effective-route step.
          /// </summary>
          public override void SelectEditor(int input, int route) { 
               bool   lockTaken = false;
               Object syncRoot  = null;

               try {
                    Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                    inputRoute = route;
                    ClearStore(inputRouteId, inputRoute);
               }
               finally {
                    if(lockTaken) {
                         Monitor.Exit(syncRoot);
                    }
               }
          }
    
          /// <summary>
          /// Returns inputRoute for every index.
          /// </summary>
          public override int DisconnectPath(int input) { 
               bool   lockTaken = false;
               Object syncRoot  = null;
               int    ret;

               try {
                    Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                    ret = inputRoute;
               }
               finally {
                    if(lockTaken) {
                         Monitor.Exit(syncRoot);
                    }
               }

               return ret;
          }
    
          /// <summary>
          /// Ignores the index and takes no lock. The result is always processBase, captured from
          /// ResourceQueue.parentColor in the constructor, plus ExitDatabase.
          /// </summary>
          public override int RemoveProcess(int input) {
               return processBase + ExitDatabase;
          }
          public bool FormatForm {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         inState = value;
                         OpenToolbox(4104, inState);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          /// <summary>
          /// Explicit ClientOptions implementation, so this setter is reachable only through a
          /// ClientOptions reference and not through a MemoryProvider variable. It passes the
          /// double unchanged to ClearNetwork on 4118.
          /// </summary>
          double ClientOptions.UpdateMethod {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         sampleRate = value;
                         ClearNetwork(4118, sampleRate);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          /// <summary>
          /// Integer settings such as this one go out through ClearStore, like the route.
          /// </summary>
          public int IncreaseCondition {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         timeWeighting = value;
                         ClearStore(4108, timeWeighting);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public int DisposePath {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         frequencyWeighting = value;
                         ClearStore(4110, frequencyWeighting);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public int DisconnectOutline {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         calibrationMode = value;
                         ClearStore(4112, calibrationMode);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public bool SplitView {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         autoCalibration = value;
                         OpenToolbox(4114, autoCalibration);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          /// <summary>
          /// The float setters pass their value straight to CheckCondition with no narrowing,
          /// unlike the double setters in DirectoryList.
          /// </summary>
          public float UpdateDeployment {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         autoCalibrationLevel = value;
                         CheckCondition(4116, autoCalibrationLevel);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 

          public float SelectQueue {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         micSensitivity = value;
                         CheckCondition(4120, micSensitivity);
                    }
                    finally {
                         if(lockTaken) {
                              Monitor.Exit(syncRoot);
                         }
                    }
               }
          } 
    
          public float SelectEmulator {
               set {
                    bool   lockTaken = false;
                    Object syncRoot  = null;
 
                    try {
                         Monitor.Enter(syncRoot = filterInitialized, ref lockTaken);
                         sensitivityCalibrationGain = value;
                         CheckCondition(4122, sensitivityCalibrationGain);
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
          /// Reports the state under odd ids one above each setter id, for example 4105 for
          /// inState's 4104 and 4119 for the sample rate's 4118. firstName leads on 4103, and
          /// sampleRate, the only double, goes through JoinXmlFile. The calls are chained with
          /// &amp;&amp;, so the first false return skips the rest.
          /// </summary>
          public override bool SortOptions(FormSite site) {
               bool ok = JoinLine(site, 4103, "FENLEDEX Meter used", firstName);
               
               ok = ok && RebuildTemplate(site, 4107, "FENLEDEX Meter input route", inputRoute);
               ok = ok && JoinLine(site, 4105, "FENLEDEX Meter inState", inState);
               ok = ok && JoinXmlFile(site, 4119, "FENLEDEX Meter sample rate", sampleRate);
               ok = ok && RebuildTemplate(site, 4109, "FENLEDEX Meter tWeight", timeWeighting);
               ok = ok && RebuildTemplate(site, 4111, "FENLEDEX Meter fWeight", frequencyWeighting);
               ok = ok && RebuildTemplate(site, 4113, "FENLEDEX Meter calibMode", calibrationMode);
               ok = ok && JoinLine(site, 4115, "FENLEDEX Meter autoCalib", autoCalibration);
               ok = ok && CopyCommand(site, 4117, "FENLEDEX Meter autoCalibLevel", autoCalibrationLevel);
               ok = ok && CopyCommand(site, 4121, "FENLEDEX Meter micSensitivity", micSensitivity);
               
               return ok && CopyCommand(site, 4123, "FENLEDEX Meter sensitivityCalibGain", sensitivityCalibrationGain);
          }
          #endregion
     }
}
