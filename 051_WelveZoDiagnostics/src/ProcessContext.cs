namespace PRIRORA.WelveZo.Diagnostics
{
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.Severity;

    /// <summary> Base command to be invoked by user.  Base provides common message factory. </summary>
    internal abstract class ProcessContext : OptionsService
    {
        /// <summary> Message composer MEF-injected as a shared instance. </summary>
        [Import( RequiredCreationPolicy = CreationPolicy.Shared )]
        private IComposesMessages messageComposer;

        /// <summary> Responsible for message templating. </summary>
        public IComposesMessages FreeTemplate => this.messageComposer;
    }
}
