/*
 * Callback type for updater messages and the request and result codes they carry; DoUpdate reports
 * NOERROR when an update starts.
 */
namespace ServiceClass
{
    public delegate void UpdaterMsgCallback(UpdaterMsgObject MsgObj);

    public enum UPDATER_REQ_TYPE
    {
        NONE = 0,
        SEND_AUTOSCAN_MSG,
    }

    public enum UPDATER_RES_CODE
    {
        NONE = 0,
        NOERROR,
        IS_ABLE_UPDATE,
        ALREADY_INSTALLED_LASTEST_VER,
        NETWORK_ERROR,
        UPDATE_SERVER_ERROR,
        UNABLE_GET_UPDATE_FILE,
        NOTIC_PROGRESS_DOWNLOAD,
        FORCE_UPDATE,
        UPDATE_NTP_CONTROL,
    }
}
