/*
 * Snapshot of what one modal dialog shows: its id, type, buttons, title, body and progress, copied
 * from a DialogData. The copy constructor lets StreamProviderServerLayout hand each listener its
 * own instance. Apart from HideButtons, every property is set only in a constructor, so a snapshot
 * cannot be changed through its public surface.
 */
using PRIRORA.ModalDialogLib;
using System;

namespace PRIRORA.ModalDialogLib
{
    public class PaneDictionaryServerLayout
    {
        public PaneDictionaryServerLayout(DialogData dialogData)
        {
            // DataId is what StreamProviderServerLayout compares to decide whether an incoming
            // snapshot updates the open dialog or is rejected.
            DataId = dialogData.DialogId;
            Type = dialogData.DialogType;
            ButtonType = dialogData.ButtonType;
            TitleText = dialogData.TitleText;
            BodyText = dialogData.BodyText;
            Progress = dialogData.Progress;
        }

        /// <summary>
        /// The strings are shared with the source, which is harmless because strings are immutable.
        /// </summary>
        public PaneDictionaryServerLayout(PaneDictionaryServerLayout other)
        {
            DataId = other.DataId;
            Type = other.Type;
            ButtonType = other.ButtonType;
            TitleText = other.TitleText;
            BodyText = other.BodyText;
            Progress = other.Progress;
        }

        public Guid DataId
        {
            get => dataId;
            private set => dataId = value;
        }

        public DialogType Type
        {
            get => type;
            private set => type = value;
        }

        public UserPromptButtonType ButtonType
        {
            get => buttonType;
            private set => buttonType = value;
        }

        /// <summary>
        /// HideButtons is the only property that can be changed after construction.
        /// </summary>
        public bool HideButtons
        {
            get => hideButtons;
            set => hideButtons = value;
        }

        public string TitleText
        {
            get => titleText;
            private set => titleText = value;
        }

        public string BodyText
        {
            get => bodyText;
            private set => bodyText = value;
        }

        public float Progress
        {
            get => progress;
            private set => progress = value;
        }

        public override string ToString()
            => string.Format("{0}:{1}:{2}:{3}", TitleText, BodyText, Type, Progress);

        private Guid dataId;
        private DialogType type;
        private UserPromptButtonType buttonType;
        private bool hideButtons;
        private string titleText;
        private string bodyText;
        private float progress;
    }
}
