/*
 * Holds the console's selected system Model and keeps it within what the current licences permit.
 * Licence features arrive through an automatic assigner bound to the LicensedFeatures network
 * function and are cached in licensedFeatures. Every Model value passing through RestrictValue is
 * then upgraded or downgraded against the licensableModelDetails table. A correction forced while
 * the stored value first loads is remembered and written back once storage reports it has
 * initialised. PageLoader calls ModelMayBeUsed before assigning, and listeners can subscribe to
 * ValueUpdateFinished and ModelLicencesUpdated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using LicenceManagerArgs = PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.UtilsLib;
using Options;
using PRIRORA.Severity;
using PRIRORA.TempestAppInit;
using PRIRORA.TempestDante;
using PRIRORA.TempestUtils;

namespace PRIRORA.AudioServer.SystemCapabilities
{
    public class SystemModelGenericFunction: EnumGenericFunction<Model>
    {                

        #region Fields

        private readonly SystemModel systemModel;
        /// <summary>
        /// Last licence info received from the assigner. It is null until the first update arrives,
        /// or when an update is not a LicensedFeaturesValueEventArgs, and licensed models then
        /// cannot be verified.
        /// </summary>
        private LicenceManagerArgs.LicensedFeaturesValueEventArgs licensedFeatures;

        /// <summary>
        /// Set on the first InitialisedFromFile notification and never cleared; until then, model
        /// corrections made by RestrictValue count as startup changes.
        /// </summary>
        private bool initialStorageDone;
        /// <summary>
        /// Records that RestrictModelSelection changed the requested model before initial storage
        /// was done, so that the corrected model gets saved.
        /// </summary>
        private bool modelWasChangedDuringStartup;

        private Action valueUpdateFinished;
        private Action modelLicencesUpdated;

        #endregion

        #region Constructors

        /// <summary>
        /// Connects the assigner page, console storage and no-grouping to this function, subscribes
        /// to licence updates, then forces the stored model to load. Loading happens while
        /// initialStorageDone is still false, so any licence correction during it sets
        /// modelWasChangedDuringStartup.
        /// </summary>
        public SystemModelGenericFunction(string name, AssignerRegularity regularity, int regular, int index,
            SystemModel systemModel, IEnumerable<Model> validEntries)
            : base (defaultModelValue, validEntries, false)
        {
            PriroraAssert.Assert(systemModel != null, "systemModel is null");            
            
            var storage = new ConsoleStorageGenericStorage(this);
            SetFunctions(new global::AudioServer.PageLoader(name, regularity, regular, index, this),
                         storage,
                         new NoGenericGrouping(this));

            var automaticModelUpdate = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            automaticModelUpdate.DisplayChanged += AutometAssignerUpdate;
            Assigner.TheAssigner.AssignById(automaticModelUpdate,
                new NetworkFunctionId("LicensedFeatures", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));
        
            ((FileStorageGenericStorage) storage).ForceLoad();
            // The event is static, so this handler runs for every storage initialisation
            // notification, but the flag check in InitialStorageIsDone acts only on the first.
            ConsoleStorageGenericStorage.InitialisedFromFile += InitialStorageIsDone;
            // Assigned after ForceLoad, which is why UpdateHardware checks systemModel for null.
            this.systemModel = systemModel;
        }

        #endregion Constructors

        #region Public Properties

        public static bool AllowUnlicensedModels { 
            // True when the process is not connected to the DSP; licence checks are then skipped
            // and every model counts as not needing a licence.
            get { return !ProcessUtil.ConnectToDsp; }
        }

        #endregion Public Properties

        #region overridden helper methods

        protected override ValueEventArgs RestrictValue(ValueEventArgs args)
        {
            // The base restriction runs first, and only Model enum results get licence
            // restriction; any other result returns the original args, not the base result.
            var requestedValue = base.RestrictValue(args)as EnumValueEventArgs<Model>;
            if (requestedValue != null) {
                var newValue = RestrictModelSelection(requestedValue);
                // Only changes made before the first storage initialisation are flagged; later
                // corrections are returned without being remembered.
                if ((newValue.EnumValue != requestedValue.EnumValue) && !initialStorageDone) {
                    modelWasChangedDuringStartup = true;
                }
                return newValue;
            }
            
            return args;
        }

        private void InitialStorageIsDone(object sender, EventArgs args)
        {
            // Called during Startup
            if (!initialStorageDone) { // Called only on first time init.
                initialStorageDone = true;
                if (modelWasChangedDuringStartup) { // Startup model has been changed - store it
                    trace.TraceEvent(TraceEventType.Information, 0, string.Format("Saving up/downgraded model {0}", CurrentEnumValue.EnumValue));
                    // Writes the corrected current value back so the stored model matches the
                    // licence-restricted one, with the origin reported as Unknown.
                    SetValue(CurrentEnumValue, false, FunctionNewValueOrigin.Unknown);
                }
            }
        }

        #endregion overridden helper methods

        #region overridden Modelling

        protected override void UpdateHardware()
        {
            if (systemModel != null) systemModel.UpdateModel();
        }
        
        /// <summary>
        /// Handlers are added and removed without a lock: each accessor combines or removes the
        /// handler on a snapshot and publishes it with CompareExchange, retrying if another thread
        /// replaced the delegate in between.
        /// </summary>
        public event Action ValueUpdateFinished {
            add {
                Action updater = valueUpdateFinished;
                Action updater2;
                do {
                    updater2 = updater;
                    Action updater3 = (Action) Delegate.Combine(updater2, value);
                    updater = Interlocked.CompareExchange(ref valueUpdateFinished, updater3, updater2);
                } while (updater != updater2);
            }
            remove {
                Action updater = valueUpdateFinished;
                Action updater2;
                do {
                    updater2 = updater;
                    Action updater3 = (Action) Delegate.Remove(updater2, value);
                    updater = Interlocked.CompareExchange(ref valueUpdateFinished, updater3, updater2);
                } while (updater != updater2);
            }
        }

        protected override void NewValueApplied()
        {
            // Copies the delegate to a local so that a concurrent unsubscribe cannot null it
            // between the check and the call.
            var handler = valueUpdateFinished;
            if (handler != null) handler();
        }

        #endregion overridden Modelling

        #region Model Licensing

        // Evaluation of available licence features

        public enum ModelLicenceStatus {
            /// <summary>
            /// Unknown means the status could not be determined, for example when licence info is
            /// missing or the model is absent from the table; ModelMayBeUsed treats it as not
            /// usable.
            /// </summary>
            Unknown = 0,
            DoesNotRequireLicence = 1,
            IsLicensed = 2,
            IsNotLicensed = 3
        }

        private void AutometAssignerUpdate(object sender, ValueEventArgs nEw)
        {            
            // The as-cast stores null for any other argument type, so later licence checks fall
            // back to the default model or to Unknown.
            licensedFeatures = nEw as LicenceManagerArgs.LicensedFeaturesValueEventArgs;
            // Notify interested ones of this change
            var handler = modelLicencesUpdated;
            if (handler != null) handler();
        }

        /// <summary>
        /// Raised after every licence info update, whether or not the new info was usable.
        /// </summary>
        public event Action ModelLicencesUpdated{
            add {
                Action updater = modelLicencesUpdated;
                Action updater2;
                do {
                    updater2 = updater;
                    Action updater3 = (Action) Delegate.Combine(updater2, value);
                    updater = Interlocked.CompareExchange(ref modelLicencesUpdated, updater3, updater2);
                } while (updater != updater2);
            }
            remove {
                Action updater = modelLicencesUpdated;
                Action updater2;
                do {
                    updater2 = updater;
                    Action updater3 = (Action) Delegate.Remove(updater2, value);
                    updater = Interlocked.CompareExchange(ref modelLicencesUpdated, updater3, updater2);
                } while (updater != updater2);
            }
        }

        // Evaluation of licensed models

        private class LicensableModelDetail
        {
            private readonly Model licensedModel;
            private readonly Model baseModel;
            private readonly LicenceManagerArgs.LicenceFeatures.LicensedFeature licensingFeature;

            /// <summary>
            /// Pairs a licensed model with the model it derives from and the licence feature that
            /// unlocks it.
            /// </summary>
            public LicensableModelDetail(Model licensedModel, Model baseModel, LicenceManagerArgs.LicenceFeatures.LicensedFeature licensingFeature)
            {
                this.licensedModel = licensedModel;
                this.baseModel = baseModel;
                this.licensingFeature = licensingFeature;
            }

            public Model LicensedModel {
                get { return licensedModel; }
            }

            public Model BaseModel {
                get { return baseModel; }
            }

            public LicenceManagerArgs.LicenceFeatures.LicensedFeature LicensingFeature {
                get { return licensingFeature; }
            }
        }

        // Allowed licence changes
        private static readonly LicensableModelDetail[] licensableModelDetails = {
            new LicensableModelDetail(Model.L100Plus, Model.L100, LicenceManagerArgs.LicenceFeatures.LicensedFeature.L100PlusCapacity),
            new LicensableModelDetail(Model.L200Plus, Model.L200, LicenceManagerArgs.LicenceFeatures.LicensedFeature.L200PlusCapacity),
            new LicensableModelDetail(Model.L350Plus, Model.L350, LicenceManagerArgs.LicenceFeatures.LicensedFeature.L350PlusCapacity),
            new LicensableModelDetail(Model.L550Plus, Model.L550, LicenceManagerArgs.LicenceFeatures.LicensedFeature.L550PlusCapacity),
            new LicensableModelDetail(Model.L350PlusE, Model.L350, LicenceManagerArgs.LicenceFeatures.LicensedFeature.L350PlusECapacity)
        };

        /// <summary>
        /// Fallback model used when licence info is missing: L550 for the live family, T500 for the
        /// broadcast family, otherwise Unknown. It is also passed to the base constructor.
        /// </summary>
        private static readonly EnumValueEventArgs<Model> defaultModelValue =
        EnumValueEventArgs<Model>.GetEnumValueEventArgs(
            Options.Options.IsLiveFamily ? Model.L550 : Options.Options.IsBroadcastFamily ? Model.T500 : Model.Unknown
        );

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SystemModelGenericFunction", SourceLevels.Information);

        /// <summary>
        /// Scans the table in order and stops at the first entry whose base or licensed model
        /// equals the request. Example: L350 with L350PlusCapacity licensed hits the third entry
        /// and becomes L350Plus; without that feature it stays L350, and the L350PlusE entry is
        /// never reached. L350PlusE without its feature hits the fifth entry and drops to L350.
        /// Models in no entry come back unchanged.
        /// </summary>
        private EnumValueEventArgs<Model> RestrictModelSelection(EnumValueEventArgs<Model> requestedValue) {
            if (AllowUnlicensedModels) { //  We'll allow anything during offline mode
                return requestedValue;
            }
            
            var licenceInfo = licensedFeatures;
            if (licenceInfo == null) { // Can't verify, so fall back to the default model if a licence is needed
                trace.TraceEvent(TraceEventType.Error, "Failed to apply model licences - no licence info available");

                // Without licence info, only models that need a licence are replaced, and they are
                // replaced by the default model.
                if (requestedValue.EnumValue.RequiresLicence()) {
                    return defaultModelValue;
                }

                return requestedValue;
            }
            var originalModel = requestedValue.EnumValue;
            var overrideModel = originalModel;
            // Check licencing
            foreach (var tranlistation in licensableModelDetails) {
                if (originalModel == tranlistation.BaseModel) { // Model can be upgraded
                    if (licenceInfo.IsFeatureLicensed(tranlistation.LicensingFeature)) { // Upgrade allowed
                        trace.TraceEvent(TraceEventType.Information, string.Format("Licence found for {0}, so upgrading requested model from {1} to {2}", tranlistation.LicensedModel, tranlistation.BaseModel, tranlistation.LicensedModel));
                        overrideModel = tranlistation.LicensedModel;
                    } 
                    break;
                }
                if (originalModel == tranlistation.LicensedModel) { // May be this model requires a licence                    
                    if (!licenceInfo.IsFeatureLicensed(tranlistation.LicensingFeature)) { // Downgrade needed
                        trace.TraceEvent(TraceEventType.Error, string.Format("No licence found for {0}, so downgrading requested model from {1} to {2}", tranlistation.LicensedModel, tranlistation.LicensedModel, tranlistation.BaseModel));
                        overrideModel = tranlistation.BaseModel;
                    }                
                    break;
                }
            }
            if (overrideModel == originalModel) {
                return requestedValue;
            }
            return EnumValueEventArgs<Model>.GetEnumValueEventArgs(overrideModel);
        }        

        /// <summary>
        /// Checks in order: no licence needed or offline mode, then presence in the table, then
        /// licence info, with any failure to verify giving Unknown. Only the first table entry for
        /// the model is consulted.
        /// </summary>
        public ModelLicenceStatus GetLicenceStatus(Model model) {            
            if (!model.RequiresLicence() || AllowUnlicensedModels) {
                return ModelLicenceStatus.DoesNotRequireLicence;
            }

            var modelDetails = licensableModelDetails.Where(_ => (_.LicensedModel == model)).ToArray();

            if (modelDetails.Length < 1) {
                PriroraAssert.Assert(false, string.Format("Failed to find licensable model {0} in s_licensableModelDetails", model));
                return ModelLicenceStatus.Unknown; // Can't verify so return unknown
            }
            
            var licenceInfo = licensedFeatures;
            if (licenceInfo == null) {
                PriroraAssert.Assert(false, "Failed to check licences - no licence info available");
                return ModelLicenceStatus.Unknown; // Can't verify so return unknown
            }

            if (!licenceInfo.IsFeatureLicensed(modelDetails[0].LicensingFeature)) {
                return ModelLicenceStatus.IsNotLicensed;
            }

            return ModelLicenceStatus.IsLicensed;
        }

        /// <summary>
        /// Usable only when no licence is needed or the licence is present; IsNotLicensed and
        /// Unknown both return false.
        /// </summary>
        public bool ModelMayBeUsed(Model model)
        {
            var status = GetLicenceStatus(model);
            return (status == ModelLicenceStatus.DoesNotRequireLicence || status == ModelLicenceStatus.IsLicensed);
        }

        #endregion Model Licensing

    }
}
