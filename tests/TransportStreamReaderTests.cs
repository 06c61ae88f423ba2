/*
 * Builds an in-memory transport stream from hand-made packets. It checks which packets
 * TransportStreamReader passes to a filter registered for PID 0x100 and how their header fields
 * and payloads are decoded. It also checks that the filter hears of the end of the stream exactly
 * once.
 */
using System.Collections.Generic;
using System.IO;
using evlaTix.DVBLib.TransportStream;
using Xunit;

namespace evlaTix.DVBLib.Tests
{
    public class TransportStreamReaderTests
    {
        private class RecordingFilter : ITransportStreamFilter
        {
            public readonly List<TransportStreamPacket> Packets = new List<TransportStreamPacket>();
            public int EndOfStreamCalls;

            public bool PacketFound(TransportStreamPacket tsPacket)
            {
                Packets.Add(tsPacket);
                return true;
            }

            public void EndOfStream()
            {
                EndOfStreamCalls++;
            }
        }

        /// <summary>
        /// Fills 188 bytes with their own index, then overwrites the start with the given bytes, so
        /// a payload's first byte shows the offset it was cut from.
        /// </summary>
        private static byte[] Packet(params byte[] start)
        {
            var packet = new byte[188];
            for (int i = 0; i < packet.Length; i++)
                packet[i] = (byte)i;
            start.CopyTo(packet, 0);
            return packet;
        }

        [Fact]
        public void ReadHandsTheFilterItsPidsPacketsThenEndOfStream()
        {
            var stream = new MemoryStream();
            // 0xE1 0x00 sets the error, start and priority bits with PID 0x100. PID 0x21 has no
            // filter. 0x7F gives scrambling 1, an adaption field, payload and counter 15. 0x20 has
            // an adaption field but no payload. The 100-byte tail is too short for a packet.
            foreach (var packet in new[] {
                Packet(0x47, 0xE1, 0x00, 0x15),
                Packet(0x47, 0x00, 0x21, 0x10),
                Packet(0x47, 0x01, 0x00, 0x7F, 2),
                Packet(0x47, 0x01, 0x00, 0x20, 183),
                new byte[100] })
                stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
            var filter = new RecordingFilter();
            var reader = new TransportStreamReader();
            reader.AddFilter(0x100, filter);

            reader.Read(stream);

            // Three full packets carry PID 0x100; the tail is dropped.
            Assert.Equal(3, filter.Packets.Count);
            Assert.Equal(1, filter.EndOfStreamCalls);
            var first = filter.Packets[0];
            Assert.Equal(new object[] { (byte)0x47, true, true, true, (ushort)0x100, TransportStreamScrablingControlType.NotScrambled, false, true, (ushort)5 },
                new object[] { first.syncByte, first.transportErrorIndicator, first.payloadUnitStartIndicator, first.transportPriority, first.packetID,
                    first.scramblingControl, first.adaptionFieldExist, first.payloadDataExist, first.continuityCounter });
            // Without an adaption field the payload starts at byte 4, so it is 184 bytes long and
            // starts with 4.
            Assert.Equal(184, first.payload.Length);
            Assert.Equal(4, first.payload[0]);
            var second = filter.Packets[1];
            Assert.Equal((TransportStreamScrablingControlType)1, second.scramblingControl);
            Assert.True(second.adaptionFieldExist);
            Assert.Equal(15, second.continuityCounter);
            // Adaption length 2 moves the start to 5 + 2 = 7, giving 188 - 7 = 181 bytes.
            Assert.Equal(181, second.payload.Length);
            Assert.Equal(7, second.payload[0]);
            // The payload bit is clear, so no payload array is made.
            Assert.False(filter.Packets[2].payloadDataExist);
            Assert.Null(filter.Packets[2].payload);
        }
    }
}
