/*
 * Defines a cue list section that can be selected and bypassed and reports changes both by
 * PropertyChanged and by its own events. It also defines a contract for objects exposing their
 * fixed set of such sections.
 */
using System;
using System.ComponentModel;

namespace PRIRORA.FrontPanel.Data.Automation
{
    public interface ICueListSection : INotifyPropertyChanged
    {
        bool IsSelected { get; set; }
        bool IsBypassed { get; set; }

        event EventHandler IsSelectedChanged;
        event EventHandler IsBypassedChanged;
    }

    public interface IHandlesCueListSections
    {
        ICueListSection SkipSection { get; }
        ICueListSection GoSection { get; }
        ICueListSection TriggerTimeSection { get; }
        ICueListSection InputActionsSection { get; }
        /// <summary>
        /// Input and output actions each have an array of subsections alongside their single
        /// top-level section.
        /// </summary>
        ICueListSection[] InputActionsSubSections { get; }
        ICueListSection FadeSection { get; }
        ICueListSection SceneIdSection { get; }
        ICueListSection SceneNameSection { get; }
        ICueListSection OutputActionsSection { get; }
        ICueListSection[] OutputActionsSubSections { get; }
        ICueListSection TransitionSection { get; }
        ICueListSection GroupSection { get; }
        ICueListSection EditSection { get; }
    }
}
