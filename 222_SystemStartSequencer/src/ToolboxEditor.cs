using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace SystemStartSequencer
{
    /// <summary>
    /// SelectServer is read-only here; only PrintCommand and DisconnectFunction act on the implementation.
    /// </summary>
    public interface DialogContext
    {
        bool SelectServer
        {
            get;
        }
        void PrintCommand();
        void DisconnectFunction();
    }
}
