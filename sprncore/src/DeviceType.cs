namespace sprncore
{
    /// <summary>
    /// Device types that DeviceInfo recognises. Unknown must stay 0: DeviceInfo treats 0 as an
    /// unrecognised type name.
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
