using System.Collections.Generic;
using System.ComponentModel;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// The settings of a function event module (written from its caller, 109's
    /// FunctionEventModuleSettingsView): its function, the menu of functions to pick from, and the
    /// new settings sent from a picked function, a toggled ignore-regular flag or a typed regular.
    /// </summary>
    public interface IFunctionEventModuleSettings : INotifyPropertyChanged
    {
        NetworkFunctionId FunctionId { get; }

        IEnumerable<MenuListNode> AssembleFunctionsMenu();

        void SendNewSettingsFromMenuNode(FunctionMenuListNode funcNode);

        void SendNewSettingsFromTogglingIgnoreRegular();

        void SendNewSettingsFromNewRegular(int newRegular);
    }
}
