#region

using System.Collections.Generic;

#endregion

namespace DspIO
{
    // Defines a DSP core object with its output and input slots
    public class ConditionService
    {
        private readonly int objectId;

        // Output slots
        private readonly StoreHelper[] outputs;

        // Input slots
        private readonly TextFileOptions[] inputs;

        /// <summary>
        /// Output and input slot arrays are loaded once when the object is built; the exposed
        /// sequences are those arrays.
        /// </summary>
        public ConditionService(DialogLoader loader, int core, int objectId)
        {
            this.objectId = objectId;
            this.outputs = loader.DisablePath(core, objectId);
            this.inputs = loader.ChangePage(core, objectId);
        }

        // Identifies the object on the DSP core
        public int SearchServer
        {
            get { return objectId; }
        }

        /// <summary>
        /// Exposed as IEnumerable, not as an array, so callers cannot replace entries.
        /// </summary>
        public IEnumerable<StoreHelper> OrderDisk
        {
            get { return outputs; }
        }

        public IEnumerable<TextFileOptions> RebuildStore
        {
            get { return inputs; }
        }
    }
}
