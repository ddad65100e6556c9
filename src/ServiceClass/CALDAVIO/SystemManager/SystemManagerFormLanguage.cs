/*
 * Fills the system manager form's static label and button texts from the shared Language
 * singleton. SetLanguage marks the model type, resets the language tables, picks a language and
 * then reads four text IDs into the static fields, so those fields keep their initial text until
 * it has run.
 */
using CommonLib;

namespace ServiceClass.CALDAVIO.SystemManager
{
    public class SystemManagerFormLanguage
    {
        public static string m_strPort = "";
        /// <summary>
        /// SetLanguage never reassigns this field, so it keeps this initial text in every language.
        /// </summary>
        public static string m_strSystemManager = "System Manager";
        public static string m_strOK = "ok";
        public static string m_strCancel = "cancel";
        public static string m_strApply = "apply";

        public SystemManagerFormLanguage()
        {
            SetLanguage(LANGUAGE_TYPE.UNKNOWN);
        }

        public static void SetLanguage(LANGUAGE_TYPE Lng)
        {
            CommUtil.SetModelType(MODEL_TYPE.SYSTEM_MANAGER);

            if (Lng == LANGUAGE_TYPE.UNKNOWN)
            {
                Language.GetInstance().InitLanguage();
                EX_LANGUAGE_TYPE.InitLanguageTypes();

                // A stored value of zero or less falls back to English; a positive value is cast
                // to the enum without any range check.
                int lng = CommUtil.GetRegIntValueEx("COMMON", "Language");

                if (lng > 0)
                {
                    Language.GetInstance().SetLanguage((LANGUAGE_TYPE)lng);
                }
                else
                {
                    Language.GetInstance().SetLanguage(LANGUAGE_TYPE.ENGLISH);
                }
            }
            else
            {
                Language.GetInstance().InitLanguage();
                EX_LANGUAGE_TYPE.InitLanguageTypes();

                Language.GetInstance().SetLanguage(Lng);
            }

            Language lang = Language.GetInstance();

            m_strPort                       = lang.GetText("IDS_CMS_LABEL_PORT");
            m_strOK                         = lang.GetText("IDS_CMS_BTN_OK");
            m_strCancel                     = lang.GetText("IDS_CMS_BTN_CANCEL");
            m_strApply                      = lang.GetText("IDS_CMS_BTN_APPLY");
        }
    }
}
