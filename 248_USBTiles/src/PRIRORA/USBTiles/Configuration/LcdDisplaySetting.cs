/*
 * Holds the contrast for one LCD, picked by index; the parameterless constructor leaves both at
 * zero, while the indexed one defaults contrast to 128.
 */
using PRIRORA.DeviceManagement.IO.GraphicsDisplays;

namespace PRIRORA.USBTiles.Configuration
{
    public class LcdDisplaySetting
    {
        public const int DefaultContrast = 128;
        
        public LcdDisplaySetting()
        {
            
        }
        
        public LcdDisplaySetting(int index, int contrast = DefaultContrast)
        {
            Index = index;
            Contrast = contrast;
        }
        
        public int Index { get; set; } 
        public int Contrast { get; set; } 
    }
}
