using System.IO;

namespace evlaTix.DVBLib.TransportStream
{
    /// <summary>
    /// Called once per packet whose PID matches, then EndOfStream once input runs out.
    /// </summary>
    public interface ITransportStreamFilter
    {
        /// <summary>
        /// a TS packet was found with the correct PID
        /// </summary>
        bool PacketFound(TransportStreamPacket tsPacket);

        /// <summary>
        /// End Of Stream was reached
        /// </summary>
        void EndOfStream();
    }

}
