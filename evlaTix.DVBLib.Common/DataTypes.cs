namespace evlaTix.DVBLib.Common.DataTypes
{
    /// <summary>
    /// A descriptor of a program map table.
    /// </summary>
    public struct Descriptor
    {
    }

    /// <summary>
    /// An elementary stream record of a program map table.
    /// </summary>
    public struct ElementaryStreamRecord
    {
    }
}
