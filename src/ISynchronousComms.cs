using System.Collections.Generic;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// One request and its reply on an open line. The sender writes TXMessageBin or TXMessage,
    /// according to MessageFormat, stores the reply in RXMessageBin or RXMessage, and lets
    /// ProcessRX decide whether to go on, send again or stop.
    /// </summary>
    public interface ISynchronousComms
    {
        string TXMessage { get; }
        List<byte> TXMessageBin { get; set; }
        string RXMessage { get; set; }
        List<byte> RXMessageBin { get; set; }
        bool ExpectsResponse { get; set; }
        Comms.PacketFormat MessageFormat { get; set; }
        Comms.Errors TXStatus { get; set; }
        Comms.Errors RXStatus { get; set; }
        Comms.ConnectionAction ProcessRX();
    }
}
