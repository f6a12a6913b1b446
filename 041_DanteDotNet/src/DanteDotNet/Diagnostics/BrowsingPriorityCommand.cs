/*
 * Shows or sets the priority of the browsing thread of the shared browser. With no priority
 * argument, it prints the current priority if the browser reports one. With a priority argument,
 * it reads the value as a ThreadPriority and passes it to the browser.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    sealed class BrowsingPriorityCommand : Command
    {
        readonly PRIRORA.DanteDotNet.Browsing.IProvidesBrowser browserProvider;

        /// <summary>
        /// The Shared creation policy makes this command use the same browser provider instance as
        /// the other importers that ask for a shared one.
        /// </summary>
        [ImportingConstructor]
        BrowsingPriorityCommand([Import(RequiredCreationPolicy = CreationPolicy.Shared)]PRIRORA.DanteDotNet.Browsing.IProvidesBrowser browserProvider)
        {
            this.browserProvider = browserProvider;
        }

        #region ICommand
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                // The help text is built each time Cmd is read and lists the allowed priority
                // names taken from the enum.
                Cmd ret = new Cmd("BrowsingPriority", "Set Diagnostic Browsing Priority.",
                                  SetBrowsingPriority,
                                  new OptionalArgument("priority", "Priority mode to use (" + JoinEnumNames(typeof(System.Threading.ThreadPriority)) + ")"));
                return ret;
            }
        }
        #endregion

        private void SetBrowsingPriority(UserArgumentValues args)
        {
            PRIRORA.DanteDotNet.Browsing.Browser browser = browserProvider.Browser;
            if (!args.ArgumentIsPresent("priority"))
            {
                System.Threading.ThreadPriority? currentPriority = browser.GetBrowsingThreadPriority();
                // A null priority prints nothing at all.
                if (currentPriority != null)
                    Console.WriteLine("Current priority: {0}", currentPriority.Value);
            }
            else
            {
                System.Threading.ThreadPriority priority;
                args.GetEnumValueForArgument<System.Threading.ThreadPriority>("priority", out priority);
                browser.SetBrowsingThreadPriority(priority);
            }
        }

        /// <summary>
        /// Appends each enum name followed by "|". For ThreadPriority this gives
        /// "Lowest|BelowNormal|Normal|AboveNormal|Highest|", so the result ends with a separator.
        /// </summary>
        string JoinEnumNames(Type enumType)
        {
            string[] enumerationNames = Enum.GetNames(enumType);
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            foreach (string name in enumerationNames)
            {
                buffer.Append(name);
                buffer.Append("|");
            }
            return buffer.ToString();
        }
    }
}
