/*
 * Holds the LED switch assigner controls for one DAW port, identified by a port number given at
 * construction. The constructor lists the control properties as expression trees, keeps that list,
 * and hands it to a helper whose results become this instance's children. LoadInScope reuses the
 * same list to build the assigner controls inside a child scope. That scope is stamped with the
 * PerDawControlMidiPort regularity, this instance's number and the Daw. prefix, which ties the
 * controls to this port's regular.
 */
using System;
using System.Collections.Generic;

using System.Linq.Expressions;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Helpers;

namespace PRIRORA.ChannelView.ViewModels.Common;

public class DawPopoutViewModel : ContainerViewModel, ILoadsInAssignerScope
{
    private const AssignerRegularity DAW_REGULARITY = AssignerRegularity.PerDawControlMidiPort;

    private const string NAME_PREFIX = "Daw.";

    /// <summary>
    /// This is the regular number within PerDawControlMidiPort; the owner supplies it, and
    /// LoadInScope writes it into the scope.
    /// </summary>
    private readonly int dawNum;

    /// <summary>
    /// These are expression trees rather than plain delegates, so the helpers receive the target
    /// property itself and not just its current value. The same list goes to child creation in the
    /// constructor and to LoadInScope, which keeps the two steps in step.
    /// </summary>
    private readonly List<Expression<Func<IBuildsAssignerControl>>> assignerControls;

    public DawPopoutViewModel(int dawNum)
    {
        this.dawNum = dawNum;

        assignerControls = new List<Expression<Func<IBuildsAssignerControl>>>
        {
            () => Pan, 
            () => SendA, 
            () => SendB, 
            () => SendC, 
            () => SendD, 
            () => SendE, 
            () => Mute, 
            () => AutoOff, 
            () => AutoRead, 
            () => AutoWrite, 
            () => AutoLatch, 
            () => AutoTouch, 
            () => AutoTrim, 
            () => QueryAuto, 
            () => QueryRec, 
            () => Play, 
            () => Stop, 
            () => Rec, 
            () => Rw, 
            () => Fw, 
            () => Rtz, 
            () => Loop, 
            () => EdShift, 
            () => EdOption, 
            () => EdAlt, 
            () => EdControl, 
            () => EdUndo, 
            () => ChanDown, 
            () => ChanUp, 
            () => BankDown, 
            () => BankUp, 
            () => Flip, 
            () => AutoSuspend, 
            () => Default, 
            () => GroupSuspend, 

            () => AllRecord,
            () => ToStart,
            () => ToEnd,
            () => Fill,
            () => Prev,
            () => Next,
            () => GotoMarker1

        };
        // The helper receives the expressions, not instances, and the new instances it returns are
        // added as children.
        AddChildren(VmHelpers.BuildListOfNewInstances(assignerControls));
    }

    public int DawNum => dawNum;

    /// <summary>
    /// These have private setters, and no code in this class assigns them; they are reached through
    /// the expressions in assignerControls.
    /// </summary>
    public LedSwitchAssignerControlViewModel Pan { get; private set; }
    public LedSwitchAssignerControlViewModel SendA { get; private set; }
    public LedSwitchAssignerControlViewModel SendB { get; private set; }
    public LedSwitchAssignerControlViewModel SendC { get; private set; }
    public LedSwitchAssignerControlViewModel SendD { get; private set; }
    public LedSwitchAssignerControlViewModel SendE { get; private set; }
    public LedSwitchAssignerControlViewModel Mute { get; private set; }
    public LedSwitchAssignerControlViewModel AutoOff { get; private set; }
    public LedSwitchAssignerControlViewModel AutoRead { get; private set; }
    public LedSwitchAssignerControlViewModel AutoWrite { get; private set; }
    public LedSwitchAssignerControlViewModel AutoLatch { get; private set; }
    public LedSwitchAssignerControlViewModel AutoTouch { get; private set; }
    public LedSwitchAssignerControlViewModel AutoTrim { get; private set; }
    public LedSwitchAssignerControlViewModel QueryAuto { get; private set; }
    public LedSwitchAssignerControlViewModel QueryRec { get; private set; }
    public LedSwitchAssignerControlViewModel Play { get; private set; }
    public LedSwitchAssignerControlViewModel Stop { get; private set; }
    public LedSwitchAssignerControlViewModel Rec { get; private set; }
    public LedSwitchAssignerControlViewModel Rw { get; private set; }
    public LedSwitchAssignerControlViewModel Fw { get; private set; }
    public LedSwitchAssignerControlViewModel Rtz { get; private set; }
    public LedSwitchAssignerControlViewModel Loop { get; private set; }
    public LedSwitchAssignerControlViewModel EdShift { get; private set; }
    public LedSwitchAssignerControlViewModel EdOption { get; private set; }
    public LedSwitchAssignerControlViewModel EdAlt { get; private set; }
    public LedSwitchAssignerControlViewModel EdControl { get; private set; }
    public LedSwitchAssignerControlViewModel EdUndo { get; private set; }
    public LedSwitchAssignerControlViewModel ChanDown { get; private set; }
    public LedSwitchAssignerControlViewModel ChanUp { get; private set; }
    public LedSwitchAssignerControlViewModel BankDown { get; private set; }
    public LedSwitchAssignerControlViewModel BankUp { get; private set; }
    public LedSwitchAssignerControlViewModel Flip { get; private set; }
    public LedSwitchAssignerControlViewModel AutoSuspend { get; private set; }
    public LedSwitchAssignerControlViewModel Default { get; private set; }
    public LedSwitchAssignerControlViewModel GroupSuspend { get; private set; }

    public LedSwitchAssignerControlViewModel AllRecord { get; private set; }
    public LedSwitchAssignerControlViewModel ToStart { get; private set; }
    public LedSwitchAssignerControlViewModel ToEnd { get; private set; }
    public LedSwitchAssignerControlViewModel Fill { get; private set; }
    public LedSwitchAssignerControlViewModel Prev { get; private set; }
    public LedSwitchAssignerControlViewModel Next { get; private set; }
    public LedSwitchAssignerControlViewModel GotoMarker1 { get; private set; }



    /// <summary>
    /// This works on an extension of the caller's scope rather than on that scope itself, and
    /// disposes the extension afterwards. The regularity, regular and prefix set here therefore go
    /// to a scope that is local to this call.
    /// </summary>
    public void LoadInScope(AssignerScope assignerScope)
    {
        using (var scope = assignerScope.Extend(String.Empty))
        {
            scope.Regularity = DAW_REGULARITY;
            // Using this instance's DawNum as the regular binds each built control to this port.
            scope.Regular = DawNum;
            scope.NamePrefix = NAME_PREFIX;
            
            // The dictionary is built from the same expression list with an empty string argument,
            // and the scope builds the controls from it under the settings made just above.
            scope.BuildAssignerControls(VmHelpers.BuildVMsAndControlsDictionary(assignerControls, String.Empty));
        }
    }
}
