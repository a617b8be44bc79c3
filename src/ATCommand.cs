/*
 * Builds one AT-style text command for an ISynchronousComms exchange and judges the reply. An
 * instance is either an initiate command, which sends the shared delimiter three times and expects
 * the reply to report entering command mode, or a normal command sent as AT plus command, payload
 * and a line break. Once RXMessage is filled in, ProcessRX returns Proceed or Repeat. The binary
 * members throw and the format is fixed to ASCII.
 */
using System;
using System.Collections.Generic;

namespace MultihopConfigurationTool
{
    public class ATCommand : ISynchronousComms
    {
        /// <summary>
        /// Guards the delimiter, which is static and so shared by every ATCommand instance.
        /// </summary>
        private static object _PropLock;
        private static char _ATDelimeter;
        static ATCommand()
        {
            _PropLock = new object();
            _ATDelimeter = '#';
        }
        public ATCommand(bool ATInitiate = false)
        {
            IsInitiate = ATInitiate;
            TXCommand = "";
            TXPayload = "";
            ExpectsResponse = true;
        }

        public static char ATDelimeter
        {
            get { lock (_PropLock) { return _ATDelimeter; } }
            set { lock (_PropLock) { _ATDelimeter = value; } }
        }

        private bool IsInitiate { set; get; }

        public string TXCommand { get; set; }
        public string TXPayload { get; set; }
        public List<byte> TXMessageBin { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public List<byte> RXMessageBin { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public Comms.PacketFormat MessageFormat { get => Comms.PacketFormat.ASCII; set => throw new NotSupportedException(); }
        public bool ExpectsResponse { get; set; }

        public string TXMessage
        {
            get
            {
                string retVal = "";
                if (IsInitiate)
                {
                    lock (_PropLock)
                    {
                        // Holding the lock across all three reads keeps them consistent if another
                        // thread changes the delimiter; the getter's own lock on the same object
                        // is re-entrant. With the default '#' this gives "###", with no line
                        // break.
                        retVal = $"{ATDelimeter}{ATDelimeter}{ATDelimeter}";
                    }
                }
                else
                {
                    // Example: TXCommand "CN" with an empty payload gives "ATCN" followed by
                    // Environment.NewLine.
                    retVal = $"AT{TXCommand}{TXPayload}{Environment.NewLine}";
                }
                return retVal;
            }
        }

        public string RXMessage { get; set; }
        public Comms.Errors TXStatus { get; set; }
        public Comms.Errors RXStatus { get; set; }

        /// <summary>
        /// Matching is case-insensitive, and RXMessage must not be null wherever ToLower is called
        /// on it. For a normal command, any reply that is not null, empty or whitespace leads to
        /// Proceed, and a blank reply leads to Repeat.
        /// </summary>
        public Comms.ConnectionAction ProcessRX()
        {
            var retVal = Comms.ConnectionAction.Repeat;
            if (IsInitiate)
            {
                if(RXMessage.ToLower().Contains("enter cmd mode"))
                {
                    retVal = Comms.ConnectionAction.Proceed;
                }
                else
                {
                    retVal = Comms.ConnectionAction.Repeat;
                }
            }
            else
            {
                if (TXCommand == "CN" && RXMessage.ToLower().Contains("exit cmd mode"))
                {
                    retVal = Comms.ConnectionAction.Proceed;
                }
                else if (!String.IsNullOrWhiteSpace(RXMessage))
                {
                    retVal = Comms.ConnectionAction.Proceed;
                }
                else
                {
                    retVal = Comms.ConnectionAction.Repeat;
                }
            }
            return retVal;
        }
    }
}
