namespace Bootloader
{
    /// <summary>
    /// What a device's boot program tells of it: its part number and the sizes and address windows
    /// of its application memory and EEPROM, read and written in blocks of Blocksize bytes.
    /// </summary>
    public class BootLoaderInformation
    {
        public int PartNumber { get; set; }
        public int AppSize { get; set; }
        public int MinAppAddress { get; set; }
        public int MaxAppAddress { get; set; }
        public int EEPSize { get; set; }
        public int MinEEPAddress { get; set; }
        public int MaxEEPAddress { get; set; }
        public int Blocksize { get; set; }
    }
}
