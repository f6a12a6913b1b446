/*
 * Holds a sample rate and raises timerInstance with a FunctionStreamServerLayout carrying the new
 * rate whenever the protected SortReference setter stores a different value; assigning an equal
 * value raises nothing.
 */
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.IODevice
{
    public class AspectEventArgsServerLayout
    {
        private SampleRate     sampleRate;
        public AspectEventArgsServerLayout()
        {
        }

        public event EventHandler<FunctionStreamServerLayout> timerInstance;

        public SampleRate SortReference
        {
            get
            {
                return this.sampleRate;
            }
            protected set
            {
                if (this.sampleRate == value)
                    return;

                this.sampleRate = value;
                
                // The field has already been updated, so handlers reading SortReference inside the
                // event see the new rate.
                this.OnSampleRateChanged(new FunctionStreamServerLayout(sampleRate));
            }
        }

        #region Functions
        private void OnSampleRateChanged(FunctionStreamServerLayout args)
        {
            // Copying the delegate to a local keeps the null check and the invocation on the same
            // handler list.
            EventHandler<FunctionStreamServerLayout> handler = this.timerInstance;
            if (handler != null)
                handler(this, args);
        }

        #endregion
    }
}
