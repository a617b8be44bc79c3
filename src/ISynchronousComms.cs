using System.Collections.Generic;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// One request and its reply on an open line. The sender writes TXMessageBin, stores the reply
    /// in RXMessageBin and lets ProcessRX decide whether to go on, send again or stop.
    /// </summary>
    public interface ISynchronousComms
    {
        List<byte> TXMessageBin { get; set; }
        List<byte> RXMessageBin { get; set; }
        bool ExpectsResponse { get; set; }
        Comms.ConnectionAction ProcessRX();
    }
}
