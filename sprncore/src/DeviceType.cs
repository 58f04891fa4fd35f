namespace sprncore
{
    /// <summary>
    /// Device types that DeviceInfo recognises. Unknown stands for an unrecognised type name.
    /// </summary>
    public enum DeviceType
    {
        Unknown = 0,
        XPrn,
        RFID,
        POS,
        Scanner
    }
}
