/*
 * Builds six automation function objects, keeps each in a read-only field and registers each with
 * the bookmark passed to the constructor. Every object is created with an identifier,
 * AssignerRegularity.Nodes, two zeros, and then a short four-character label followed by longer
 * names. The public getters only hand back the stored objects; nothing is created or replaced
 * after construction.
 */
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServer.Automation.GenericFunctions;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class ActivatorOptions
    {
        /// <summary>
        /// Readonly, so these six references are fixed once the constructor returns, and every
        /// caller of a getter gets the same instance.
        /// </summary>
        private readonly ViewCollection RollbackThreshold;
        private readonly AutoglideEnabledFunction autoglideEnabled;
        private readonly AutoglideGlideTimeFunction autoglideGlideTime;
        private readonly SceneRecallGlobalWriteFunction SceneRecallGlobalWrite;
        private readonly ProjectStorePendingDataFunction projectStorePendingData;
        private readonly WriteOnTouchFunction WriteOnTouch;

        /// <summary>
        /// Each create-then-register pair must keep this order: InsertReference receives the
        /// property, which reads the field, so calling it before the assignment would register
        /// null.
        /// </summary>
        public ActivatorOptions(Bookmark routeControllerRef)
        {
            // RollbackThreshold is the only entry typed as ViewCollection and the only one given
            // three names (short, middle and full), where the others get two.
            RollbackThreshold = new ViewCollection("RollbackThreshold", AssignerRegularity.Nodes, 0, 0, "Roll", "Roll Thresh", "Rollback Threshold");
            routeControllerRef.InsertReference(RollbackThresholdFunction);

            autoglideEnabled = new AutoglideEnabledFunction("AutoglideEnabled", AssignerRegularity.Nodes, 0, 0, "Glde", "Autoglide");
            routeControllerRef.InsertReference(AutoglideEnabledFunction);

            autoglideGlideTime = new AutoglideGlideTimeFunction("AutoglideGlideTime", AssignerRegularity.Nodes, 0, 0, "GlTm", "Glide Time");
            routeControllerRef.InsertReference(AutoglideGlideTimeFunction);

            SceneRecallGlobalWrite = new SceneRecallGlobalWriteFunction("SceneRecallGlobalWrite", AssignerRegularity.Nodes, 0, 0, "GlWr", "Scene Recall Global Write");
            routeControllerRef.InsertReference(SceneRecallGlobalWriteFunction);

            projectStorePendingData = new ProjectStorePendingDataFunction("ProjectStorePendingData", AssignerRegularity.Nodes, 0, 0, "StPn", "Store Pending Mix Data");
            routeControllerRef.InsertReference(ProjectStorePendingDataFunction);

            WriteOnTouch = new WriteOnTouchFunction("WriteOnTouch", AssignerRegularity.Nodes, 0, 0, "TWrt", "Write on Touch");
            routeControllerRef.InsertReference(WriteOnTouchFunction);
        }

        public ViewCollection RollbackThresholdFunction
        {
            get
            {
                return (RollbackThreshold);
            }
        }

        public AutoglideEnabledFunction AutoglideEnabledFunction
        {
            get
            {
                return (autoglideEnabled);
            }
        }

        public AutoglideGlideTimeFunction AutoglideGlideTimeFunction
        {
            get
            {
                return (autoglideGlideTime);
            }
        }

        public SceneRecallGlobalWriteFunction SceneRecallGlobalWriteFunction
        {
            get
            {
                return (SceneRecallGlobalWrite);
            }
        }

        public ProjectStorePendingDataFunction ProjectStorePendingDataFunction
        {
            get
            {
                return (projectStorePendingData);
            }
        }

        public WriteOnTouchFunction WriteOnTouchFunction
        {
            get
            {
                return (WriteOnTouch);
            }
        }
    }
}
