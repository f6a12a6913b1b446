/*
 * Holds one int and seven double settings, and the ShowActivator method resets them to fixed
 * defaults. The constructor calls that reset, so a fresh instance starts at the defaults. The
 * property names do not match their fields: ResolvePartition wraps _hysteresis, ShowAssembly
 * through UpdateBitmap wrap the five temperature fields in declaration order, DeleteMemory wraps
 * _vccMultiplier and DisableGroup wraps _senseTempCal.
 */
namespace AudioEngine
{
    internal class MenuResolver
    {
        private int _hysteresis;
        private double _hcTemperature;
        private double _ncTemperature;
        private double _noactSlaveTemperature;
        private double _isoRhTemperature;
        private double _isoAckTemperature;
        private double _vccMultiplier;
        private double _senseTempCal;
        public MenuResolver()
        {
            ShowActivator();
        }

        /// <summary>
        /// Here ShowActivator is a method rather than a property. It sets _hysteresis to 0, the
        /// five temperature fields to 1.0, _vccMultiplier to 0.01 and _senseTempCal to 0.0001.
        /// </summary>
        public void ShowActivator()
        {
            _hysteresis = 0;
            _hcTemperature = 1.0;
            _ncTemperature = 1.0;
            _noactSlaveTemperature = 1.0;
            _isoRhTemperature = 1.0;
            _isoAckTemperature = 1.0;
            _vccMultiplier = 0.01;
            _senseTempCal = 0.0001;
        }

        public int ResolvePartition
        {
            get { return _hysteresis; }
            set { _hysteresis = value; }
        }

        public double ShowAssembly
        {
            get { return _hcTemperature; }
            set { _hcTemperature = value; }
        }

        public double OrderDialog
        {
            get { return _ncTemperature; }
            set { _ncTemperature = value; }
        }

        public double ViewPath
        {
            get { return _noactSlaveTemperature; }
            set { _noactSlaveTemperature = value; }
        }

        public double CloseFile
        {
            get { return _isoRhTemperature; }
            set { _isoRhTemperature = value; }
        }

        public double UpdateBitmap
        {
            get { return _isoAckTemperature; }
            set { _isoAckTemperature = value; }
        }

        public double DeleteMemory
        {
            get { return _vccMultiplier; }
            set { _vccMultiplier = value; }
        }

        public double DisableGroup
        {
            get { return _senseTempCal; }
            set { _senseTempCal = value; }
        }
    }
}
