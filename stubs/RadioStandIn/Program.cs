// Stands in for the multihop radios, which are devices and are not rebuilt: a console program
// serving a small network (a master and two other radios) over Modbus TCP on 127.0.0.1 and over a
// serial port (Modbus RTU and the boot-loader protocol), following the register table in README.
using System;
using System.Threading;

namespace RadioStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            StandIn standIn = new StandIn(Array.IndexOf(args, "--dxm") >= 0);
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--tcp")
                {
                    Console.WriteLine("Listening on 127.0.0.1:" + standIn.ListenTcp(int.Parse(args[i + 1])));
                }
                else if (args[i] == "--serial")
                {
                    standIn.ListenSerial(args[i + 1]);
                    Console.WriteLine("Listening on " + args[i + 1]);
                }
            }
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: RadioStandIn [--tcp PORT] [--serial DEVICE] [--dxm]");
                return 1;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
