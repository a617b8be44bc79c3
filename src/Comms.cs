namespace Comms
{
    /// <summary>
    /// How a message travels on the line: raw bytes or text.
    /// </summary>
    public enum PacketFormat
    {
        Binary,
        ASCII,
    }

    /// <summary>
    /// What went wrong with one side of an exchange.
    /// </summary>
    public enum Errors
    {
        None,
        Timeout,
        Cancelled,
        PortError,
    }

    /// <summary>
    /// What the sender does after a message judged its reply.
    /// </summary>
    public enum ConnectionAction
    {
        None,
        Proceed,
        Repeat,
        Stop,
    }

    /// <summary>
    /// The route to the radio. The DXM types reach it through a DXM controller.
    /// </summary>
    public enum ConnectionType
    {
        None,
        Serial,
        TCP,
        DXMSerial,
        DXMTCP,
        DXMTCP_VPN,
    }
}
