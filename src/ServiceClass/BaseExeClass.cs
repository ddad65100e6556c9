/*
 * Abstract base for an executable entry in a list. It keeps the file path and display name, and
 * reports whether the program is running by passing the path to SystemControl.IsRunning;
 * subclasses supply start and stop.
 */
namespace ServiceClass
{
    public abstract class BaseExeClass
    {
        protected bool m_bShow = true;

        private string m_strFilePath = "";
        private string m_strDisplayFileName= "";

        protected bool m_bIsAlwaysExecute = false;

        private BaseExeClass() { }
        public BaseExeClass(string strFilePath, string strDisplayFileName)
        {
            m_strFilePath = strFilePath;
            m_strDisplayFileName = strDisplayFileName;
        }
        
        ~BaseExeClass()
        { }


        public abstract bool StartExeFile();
        public abstract bool StopExeFile();


        public string GetFileName
        { get { return m_strDisplayFileName; } }

        public bool IsShowlist
        { get { return m_bShow; } }

        public bool IsRunningExe
        { get { return SystemControl.IsRunning(m_strFilePath); } }
    }
}
