/*
 * Runs in one of two modes chosen by the arguments. With exactly three arguments and --activate
 * first, it passes the PayPal ID and product key to Licensing.Activate and prints the result, or
 * the message of an ApplicationException. With a file path and a PID that parses as a ushort, it
 * prints the licence state, registers one PrintingFilter for that PID and reads the file. Any
 * other arguments print the usage and give exit code 1.
 */
using System;
using System.IO;
using evlaTix.DVBLib.Common;
using evlaTix.DVBLib.TransportStream;

namespace evlaTix.DVBLib.Example
{
    /// <summary>
    /// Prints the packets of one PID of a transport stream file, or activates the licence.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Counts and prints each packet handed to it, which are only the packets of the PID it was
        /// registered for.
        /// </summary>
        private class PrintingFilter : ITransportStreamFilter
        {
            private int count;

            public bool PacketFound(TransportStreamPacket tsPacket)
            {
                count++;
                // A packet with its payload bit clear has a null payload, so an empty array is
                // formatted instead.
                Console.WriteLine("PID {0} CC {1} start {2} scrambling {3}: {4}", tsPacket.packetID, tsPacket.continuityCounter,
                    tsPacket.payloadUnitStartIndicator, tsPacket.scramblingControl,
                    HexString.ByteArrayToHexString(tsPacket.payload ?? new byte[0]));
                return true;
            }

            public void EndOfStream()
            {
                // Called once after the stream runs out, so count then holds every packet of the
                // chosen PID.
                Console.WriteLine("End of stream: {0} packets", count);
            }
        }

        public static int Main(string[] args)
        {
            ushort pid;
            if (args.Length == 3 && args[0] == "--activate")
            {
                try
                {
                    Console.WriteLine("Activate: {0}", Licensing.Activate(args[1], args[2]));
                }
                catch (ApplicationException ex)
                {
                    // Only ApplicationException is caught, and its message is printed as the
                    // reason for the refusal.
                    Console.WriteLine("Activate refused: {0}", ex.Message);
                }
            }
            else if (args.Length == 2 && ushort.TryParse(args[1], out pid))
            {
                Console.WriteLine("Licensed: {0}", Licensing.isLicensed());
                var reader = new TransportStreamReader();
                reader.AddFilter(pid, new PrintingFilter());
                // The file is disposed only after Read returns, which is after EndOfStream has
                // reached the filter.
                using (var stream = File.OpenRead(args[0]))
                    reader.Read(stream);
            }
            else
            {
                Console.WriteLine("Usage: Example <file.ts> <pid> | Example --activate <paypalId> <productKey>");
                return 1;
            }
            // Both modes end with 0, including a refused activation.
            return 0;
        }
    }
}
