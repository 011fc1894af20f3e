/*
 * Named integer codes for service registration rules, connection types and connection states; each
 * starts at 1, so the enum default 0 names no member.
 */
namespace OmneWrapDotNet
{
    public enum WrpRegRqRule
    {
        FORWARD_ALL = 1,
        FORWARD_ROUND_ROBIN = 2,
        FORWARD_ALL_AND_CASCADE = 3,
    }
    public enum WrpCnnType
    {
        NORMAL = 1,
        COMPRESS = 2,
        SSL = 3,
        COMPSSL = 4,
    }
    public enum WrpCnnState
    {
        NONE = 1,
        OPENED = 2,
        CLOSED = 3,
        BROKEN = 4
    }
}
