/*
 * Carries a result code, an application name and message lines, such as download progress, to an
 * updater callback.
 */
using System;
using System.Collections.Generic;

namespace ServiceClass
{
    public class UpdaterMsgObject
    {
        public UPDATER_RES_CODE m_nCode;
        public String m_strAppName = "";
        public List<String> m_lstMsg = new List<string>();
    }
}
