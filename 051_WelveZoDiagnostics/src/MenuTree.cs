/*
 * Extends WindowResolver's operation lookup with a message composer that MEF injects as a shared
 * instance and exposes to derived commands through HideMethod.
 */
using PRIRORA.WelveZo.Implementation.Messaging;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Diagnostics
{
    internal abstract class MenuTree : WindowResolver
    {
        [Import(RequiredCreationPolicy = CreationPolicy.Shared)]
        private IComposesMessages namesLength;

        protected MenuTree()
        {
        }

        public IComposesMessages HideMethod { get { return namesLength; } }
    }
}
