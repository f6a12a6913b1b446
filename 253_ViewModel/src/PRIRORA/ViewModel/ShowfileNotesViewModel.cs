namespace PRIRORA.ViewModel
{
    /// <summary>
    /// The show's notes on the showfile manager; their editing is switched off while a template
    /// mode is active.
    /// </summary>
    public class ShowfileNotesViewModel : UIFramework.ViewModel
    {
        private bool editDisabled;

        public bool EditDisabled
        {
            get { return editDisabled; }
            private set
            {
                if (editDisabled == value)
                    return;
                editDisabled = value;
                OnPropertyChanged("EditDisabled");
            }
        }

        public void SetEditDisabled(bool disabled)
        {
            EditDisabled = disabled;
        }
    }
}
