/*
 * Event arguments carrying one recorder, read through AttachFile; the attach and detach handlers
 * of StubManagerAspectToken use it to subscribe and unsubscribe.
 */
namespace RehearseMode
{
    using System;

    public class PackageQueueAspectToken : EventArgs
    {
        private readonly ConfigSerializerAspectToken recorder;

        public PackageQueueAspectToken(ConfigSerializerAspectToken recorder)
        {
            this.recorder = recorder;
        }

        public ConfigSerializerAspectToken AttachFile
        {
            get { return this.recorder; }
        }
    }
}
