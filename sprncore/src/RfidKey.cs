namespace sprncore
{
    /// <summary>
    /// Mifare key type; A comes first, being the default of frmMain and frmRfidKey.
    /// </summary>
    public enum RfidKeyType
    {
        A,
        B
    }

    /// <summary>
    /// Where the key value comes from: the transport key, the user key held by the reader, or
    /// the special key typed by the user.
    /// </summary>
    public enum RfidKeyLocation
    {
        Transport,
        User,
        Special
    }
}
