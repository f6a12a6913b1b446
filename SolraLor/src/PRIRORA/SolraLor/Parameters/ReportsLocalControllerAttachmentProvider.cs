using System;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// Holds the program's reporter of local controller attachment (the last one registered), so that
    /// those who listen to it need not be made after it: until one is registered it is null, and
    /// registering one (not null) raises <see cref="ProviderRegistered"/>.
    /// </summary>
    public static class ReportsLocalControllerAttachmentProvider
    {
        private static volatile IReportsLocalControllerAttachment s_reportsLocalControllerAttachment;

        public static IReportsLocalControllerAttachment ReportsLocalControllerAttachment
        {
            get { return s_reportsLocalControllerAttachment; }
            set
            {
                s_reportsLocalControllerAttachment = value;
                var handler = ProviderRegistered;
                if (value != null && handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            }
        }

        public static event EventHandler ProviderRegistered;
    }
}
