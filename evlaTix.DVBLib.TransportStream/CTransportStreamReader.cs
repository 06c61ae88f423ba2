using System;
using System.Collections.Generic;
using System.IO;

namespace evlaTix.DVBLib.TransportStream
{
    /// <summary>
    /// Reads a transport stream and hands each packet to the filters for its PID.
    /// </summary>
    public class TransportStreamReader
    {
        /// <summary>
        /// Size of a transport stream packet in bytes.
        /// </summary>
        private const int PacketSize = 188;

        private readonly List<KeyValuePair<ushort, ITransportStreamFilter>> filters = new List<KeyValuePair<ushort, ITransportStreamFilter>>();

        /// <summary>
        /// Adds a filter which gets the packets with the given PID.
        /// </summary>
        /// <param name="packetID">PID of the packets for the filter</param>
        /// <param name="filter">Filter</param>
        public void AddFilter(ushort packetID, ITransportStreamFilter filter)
        {
            filters.Add(new KeyValuePair<ushort, ITransportStreamFilter>(packetID, filter));
        }

        /// <summary>
        /// Reads the stream until it runs out; a last piece shorter than a packet is no packet.
        /// </summary>
        /// <param name="stream">Transport stream</param>
        public void Read(Stream stream)
        {
            var buffer = new byte[PacketSize];
            while (ReadPacket(stream, buffer))
            {
                var packet = ParsePacket(buffer);
                foreach (var filter in filters)
                {
                    if (filter.Key == packet.packetID)
                        filter.Value.PacketFound(packet);
                }
            }
            foreach (var filter in filters)
                filter.Value.EndOfStream();
        }

        private static bool ReadPacket(Stream stream, byte[] buffer)
        {
            int count = 0, read;
            while (count < PacketSize && (read = stream.Read(buffer, count, PacketSize - count)) > 0)
                count += read;
            return count == PacketSize;
        }

        private static TransportStreamPacket ParsePacket(byte[] buffer)
        {
            var packet = new TransportStreamPacket
            {
                syncByte = buffer[0],
                transportErrorIndicator = (buffer[1] & 0x80) != 0,
                payloadUnitStartIndicator = (buffer[1] & 0x40) != 0,
                transportPriority = (buffer[1] & 0x20) != 0,
                packetID = (ushort)(((buffer[1] & 0x1F) << 8) | buffer[2]),
                scramblingControl = (TransportStreamScrablingControlType)(buffer[3] >> 6),
                adaptionFieldExist = (buffer[3] & 0x20) != 0,
                payloadDataExist = (buffer[3] & 0x10) != 0,
                continuityCounter = (ushort)(buffer[3] & 0x0F)
            };
            if (packet.payloadDataExist)
            {
                var start = packet.adaptionFieldExist ? 5 + buffer[4] : 4;
                packet.payload = new byte[PacketSize - start];
                Array.Copy(buffer, start, packet.payload, 0, packet.payload.Length);
            }
            return packet;
        }
    }
}
