namespace AudioEngine
{
    /// <summary>
    /// Data block used by nodes that output a double value
    /// </summary>
    internal class GroupLayout
    {
        public double ActiveValue;
        public double TestingValue;
        public double CheckValue;
        public int DeletedValue;
        public float RenamedValue;
        public float[] PendingValue;
        public float ChildValue;
        public double EditValue;

        /// <summary>
        /// Construct
        /// </summary>
        public GroupLayout()
        {
            // Starts from the defaults that ResolveSymbol restores.
            this.ResolveSymbol();
        }

        /// <summary>
        /// Set default values for data
        /// </summary>
        public void ResolveSymbol()
        {
            this.ActiveValue = 0;
            // Defaults: TestingValue is 44100 and RenamedValue is 1.0; all other fields are zero.
            this.TestingValue = 44100;
            this.CheckValue = 0;
            this.DeletedValue = 0;
            this.RenamedValue = 1.0f;
            // Each reset allocates a new five-element array, so code holding the previous array
            // does not see the reset.
            this.PendingValue = new float[5];
            for (int i = 0; i < 5; i++)
            {
                this.PendingValue[i] = 0.0f;
            }

            this.ChildValue = 0.0f;
            this.EditValue = 0.0;
        }
    }
}
