using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using NetworkTypes;

namespace SystemStartSequencer
{
    /// <summary>
    /// JoinGroup is read-only here; only CloseNetwork and EnableSymbol act on the implementation.
    /// </summary>
    public interface ToolboxEditor
    {
        bool JoinGroup
        {
            get;
        }
        void CloseNetwork();
        void EnableSymbol();
    }
}
