/*
 * Plain data shapes for a parsed MPEG transport stream: one packet's header flags and payload, the
 * program association table with its program-number-to-PID records, the program map table with
 * descriptors and elementary stream records, and codes naming stream kinds. The PAT and PMT
 * structs hold their records in lists.
 */
using System.Collections.Generic;
using evlaTix.DVBLib.Common.DataTypes;

namespace evlaTix.DVBLib.TransportStream
{
    /// <summary>
    /// Mirrors the two scrambling bits of a packet header; value 1 has no named member, so casting
    /// 1 gives an unnamed enum value.
    /// </summary>
    public enum TransportStreamScrablingControlType
    {
        NotScrambled = 0,
        ScrambledEven = 2,
        ScrambledOdd = 3
    }

    public struct TransportStreamPacket
    {
        public byte syncByte;
        public bool transportErrorIndicator;
        public bool payloadUnitStartIndicator;
        public bool transportPriority;
        public ushort packetID;
        public TransportStreamScrablingControlType scramblingControl;
        public bool adaptionFieldExist;
        public bool payloadDataExist;
        /// <summary>
        /// Holds the 4-bit counter that steps by one per packet on the same PID, so it fits easily
        /// in a ushort.
        /// </summary>
        public ushort continuityCounter;

        public byte[] payload;
    }

    public struct PatProgramRecord
    {
        public ushort ProgramNumber;
        public ushort pid;
    }

    public struct TransportStreamPat
    {
        public ushort TableId;
        public bool SectionSyntaxIndicator;
        public ushort SectionLength;
        public ushort TransportStreamId;
        public ushort VersionNumber;
        public bool CurrentNextIndicator;
        public ushort SectionNumber;
        public ushort LastSectionNumber;

        /// <summary>
        /// Copying this struct copies only the list reference, so both copies share and modify one
        /// list of records.
        /// </summary>
        public List<PatProgramRecord> ProgramRecords;
        public uint CRC32;
    }

    public struct TransportStreamPmt
    {
        public ushort ProgramInfoLength;

        public List<Descriptor> SDescriptors;
        public List<ElementaryStreamRecord> ESRecords;
        public uint CRC32;
    }

    /// <summary>
    /// Numeric values match the stream_type byte of PMT elementary stream entries, so a byte read
    /// from a section can be cast straight to this enum.
    /// </summary>
    public enum ElementaryStreamType
    {
        MPEG1Video = 1,
        MPEG2Video = 2,
        MPEG1Audio = 3,
        MPEG2Audio = 4,
        MPEG2PrivateTableSections = 5,
        MPEG2PESPrivateData = 6,
        MHEGPackets = 7,
        MPEG2AnnexADSMCC = 8,
        ITUTRecH_222_1 = 9,
        ISO13818_6A = 10,
        ISO13818_6B = 11,
        ISO13818_6C = 12,
        ISO13818_6D = 13,
        ISO13818_1Aux = 14,
        ISO13818_7Audio = 15,
        MPEG4Visual = 16,
        ISO14496_3Audio = 17,
        ISO14496_1SLPacketizedStream = 18,
        ISO14496_1SLPacketizedStream2 = 19,
        ISO13818_6SynchronizedDownloadProtocol = 20,

        PESPacketMetaData = 21,
        MetaData_SectionsMetaData = 22,
        DataCarouselMetaData = 23,
        ObjectCarouselMetaData = 24,
        SynchronizedDownloadProtocolMetaData = 25,
        IPMPStream = 26, /*MPEG-2 IPMP stream*/
        AVCVideoStream = 27,
        IPMPSteam2 = 127,

        Other = 255
    }

    /// <summary>
    /// No explicit values are given, so members count from 0 in order: AC3Audio is 0 and AVCVideo
    /// is 3.
    /// </summary>
    public enum ElementryStreamDetectedType
    {
        AC3Audio, MPEG2Video, MPEG2Audio, AVCVideo
    }

};
