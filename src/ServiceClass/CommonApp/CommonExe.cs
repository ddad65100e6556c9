/*
 * A plain executable entry: StartExeFile and StopExeFile do nothing and only report success.
 */
namespace ServiceClass.CommonApp
{
    class CommonExe : BaseExeClass
    {
        public CommonExe(string ExeFilePath, string DisplayFileName)
            : base(ExeFilePath, DisplayFileName)
        { }

        ~CommonExe() { }

        public override bool StartExeFile() { return true; }

        public override bool StopExeFile() { return true; }
    }
}
