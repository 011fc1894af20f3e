using System.Text;

namespace OmneWrapDotNet
{
    /// <summary>
    /// Communications connection type.
    /// C[#] Encoding NORMAL None;  COMPRESS  zlib
    /// C[#] Security NORMAL None SSL;  COMPSSL  zlib
    /// </summary>
    public enum WrpCnnType
    {
        NORMAL,
        COMPRESS,
        SSL,
        COMPSSL
    }

    /// <summary>
    /// Connection states.
    /// </summary>
    public enum WrpCnnState
    {
        /// <summary>
        /// NONE is also reported for any engine event type that has no mapping.
        /// </summary>
        NONE,
        OPENED,
        BROKEN,
        CLOSED
    }
} // end namespace
