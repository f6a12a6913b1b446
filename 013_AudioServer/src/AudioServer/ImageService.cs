/*
 * A menu setting over sample-rate values kept in console storage. The constructor calls ForceLoad
 * on that storage and then refreshes hardware, and after each new value is applied the lastId
 * event is raised.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ImageService : MenuItemAttribute<SampleRate>
    {
        public event Action lastId;
        public ImageService(string nameToken, string[] reasonCount, EnumValueEventArgs<SampleRate> syncObjectLength, CmdLevel activeKeywords = null, IEnumerable<SampleRate> activeNames = null)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, GenericFunctionStorageClass.ConsoleStorage, activeNames)
        {
                if (GenericStorage is ConsoleStorageGenericStorage)
                {
                    (GenericStorage as ConsoleStorageGenericStorage).ForceLoad();
                }
                RefreshHardware();
        }

        protected override void NewValueApplied()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            Action temp = lastId;
            if (temp != null)
            {
                temp.Invoke();
            }
        }
    }
}
