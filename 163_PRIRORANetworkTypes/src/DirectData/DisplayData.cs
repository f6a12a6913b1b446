/*
 * Local display form of a dialog. It takes the id, type, buttons, title, body and progress from a
 * DialogData or another DisplayData, and adds a HideButtons flag that only this class has.
 */
using System;

namespace PRIRORA.NetworkTypes.DirectData
{
    public class DisplayData
    {
        public DisplayData (DialogData dialogData)
		{
            DataId = dialogData.DialogId;

			Type = dialogData.DialogType;
			ButtonType = dialogData.ButtonType;

			TitleText = dialogData.TitleText;
			BodyText = dialogData.BodyText; 
			Progress = dialogData.Progress;
		}

		public DisplayData (DisplayData d)
		{
            // HideButtons is not carried over, so a copy starts with it false.
            DataId = d.DataId;

            Type = d.Type;
            ButtonType = d.ButtonType;

            TitleText = d.TitleText;
			BodyText = d.BodyText; 
			Progress = d.Progress;
		}

		public Guid DataId { get; private set; }

		public DialogType Type { get; private set; }

		public UserPromptButtonType ButtonType { get; private set; }

		public bool HideButtons { get; set; }

		public string TitleText { get; private set; }

		public string BodyText { get; private set; }

		public Single Progress { get; private set; }

      public override string ToString()
      {
        return string.Format(@"{0}:{1}:{2}:{3}", TitleText, BodyText, Type, Progress);
      }
    }
}
