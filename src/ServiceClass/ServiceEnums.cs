/*
 * Result codes for connections and the lifecycle states of a managed service.
 */
namespace ServiceClass
{
    public enum CONNECTION_RES_CODE
    {
        NONE = 0,
        NOERROR,
        FAIL,
        UNKNWONERROR,
    }

    public enum STATUS
    {
        START = 0,
        STOP,
        DONE,
    }
}
