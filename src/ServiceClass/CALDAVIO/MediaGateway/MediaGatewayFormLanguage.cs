/*
 * Holds the static display strings for a media gateway form and fills them from the
 * CommonLib.Language singleton. SetLanguage first sets the model type to MG, then initialises the
 * language tables and picks a language: either the one passed in, or for MAX_LNG the stored
 * "COMMON"/"Language" value, falling back to Korean when that value is not positive. It then
 * reloads each text field by resource key. m_strSystemManager and m_strMediaGateway keep their
 * initial values, and m_strIP is always "IP".
 */
using CommonLib;

#pragma warning disable 1591
namespace ServiceClass.CALDAVIO.MediaGateway
{
    public class MediaGatewayFormLanguage
    {
        public static string m_strMulticastInputError = "";
        public static string m_strMulticastRangeError = "";
        public static string m_strMulticastIPDClass = "";
        public static string m_strConfirmPort = "";
        public static string m_strInsertWrongIP = "";
        public static string m_strInsertRightPort = "";

        public static string m_strSystemManager = "System Manager";
        public static string m_strMediaGateway = "Media Gateway";
        public static string m_strPort = "";
        public static string m_strIP = "";
        public static string m_strOK = "ok";
        public static string m_strCancel = "cancel";
        public static string m_strApply = "apply";
        /// <summary>
        /// Every instance construction reloads all the shared static strings with the stored
        /// language setting.
        /// </summary>
        public MediaGatewayFormLanguage()
        {
            SetLanguage(LANGUAGE_TYPE.MAX_LNG);
        }

        public static void SetLanguage(LANGUAGE_TYPE Lng)
        {
            CommonLib.CommUtil.SetModelType(MODEL_TYPE.MG);

            int iLng = 0;

            if (Lng == LANGUAGE_TYPE.MAX_LNG)
            {
                CommonLib.Language.GetInstance().InitLanguage();
                EX_LANGUAGE_TYPE.InitLanguageTypes();
                iLng = CommonLib.CommUtil.GetRegIntValueEx("COMMON", "Language");

                // A stored value of 0 or less selects Korean; any positive value is cast straight
                // to LANGUAGE_TYPE.
                if (iLng > 0)
                    CommonLib.Language.GetInstance().SetLanguage((LANGUAGE_TYPE)iLng);
                else
                    CommonLib.Language.GetInstance().SetLanguage(LANGUAGE_TYPE.KOREAN);
            }
            else
            {
                CommonLib.Language.GetInstance().InitLanguage();
                EX_LANGUAGE_TYPE.InitLanguageTypes();

                CommonLib.Language.GetInstance().SetLanguage(Lng);
            }

            // The lookups must follow SetLanguage on the singleton; otherwise GetText would return
            // texts for the previously selected language.
            CommonLib.Language oLg = CommonLib.Language.GetInstance();
            m_strMulticastInputError = oLg.GetText("IDS_CMS_MULTICAST_PORT_INPUT_ERROR");
            m_strMulticastRangeError = oLg.GetText("IDS_CMS_MULTICAST_PORT_RANGE_INPUT_ERROR");
            m_strMulticastIPDClass = oLg.GetText("IDS_CMS_MULTICAST_IP_D_CLASS");
            m_strInsertWrongIP = oLg.GetText("IDS_CMS_MSG_EMPTY_IP");
            m_strInsertRightPort = oLg.GetText("IDS_CMS_MSG_EMPTY_PORT_NUMBER");
            m_strPort = oLg.GetText("IDS_CMS_LABEL_PORT");
            m_strConfirmPort = oLg.GetText("IDS_CMS_MSG_CONFIRM_PORT");
            m_strOK = oLg.GetText("IDS_CMS_BTN_OK");
            m_strCancel = oLg.GetText("IDS_CMS_BTN_CANCEL");
            m_strApply = oLg.GetText("IDS_CMS_BTN_APPLY");
            m_strIP = "IP";
        }
    }
}
