// The service manager's part, in short: each command is a few lines over the library's own calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonLib;
using ServiceClass;
using ServiceClass.CALDAVIO.MediaGateway;
using ServiceClass.CALDAVIO.SystemManager;
using ServiceClass.Updater;

/// <summary>
/// A command-line front end over the service library: the first argument picks the command, and a
/// wrong command or argument count falls through to the usage line.
/// </summary>
class Program
{
    /// <summary>
    /// Returns 1 only for the usage line or an unknown service name; a start or stop whose call
    /// returns false still exits 0.
    /// </summary>
    static int Main(string[] args)
    {
        // A missing first argument becomes "", which matches no command and so reaches the usage
        // branch.
        string strCommand = args.Length > 0 ? args[0] : "";

        if (strCommand == "list")
        {
            foreach (BaseServiceClass service in SystemControl.GetInstalledServices())
                Console.WriteLine("service " + service.GetServiceName + " (" + service.GetServiceDisplayName + "): " + service.GetServiceStatus());
            foreach (ApplicationUpdateInfo updater in SystemControl.GetInstalledUpdater())
                Console.WriteLine("updater " + updater.GetModelName + " (" + updater.GetDisplayedName + "): " + updater.GetVersion() + " / " + updater.GetDisplayVersion());
        }
        else if (strCommand == "exes" && args.Length == 2)
        {
            // A null result from GetExeClass is replaced by an empty list, so the loop prints
            // nothing instead of throwing.
            foreach (BaseExeClass exe in SystemControl.GetExeClass(args[1]) ?? new List<BaseExeClass>())
                Console.WriteLine(exe.GetFileName + ": " + (exe.IsRunningExe ? "running" : "not running"));
        }
        else if ((strCommand == "start" || strCommand == "stop") && args.Length == 2)
        {
            // The name must match GetServiceName exactly, with case; when several match, the first
            // installed one is used.
            BaseServiceClass service = SystemControl.GetInstalledServices().FirstOrDefault(s => s.GetServiceName == args[1]);
            if (service == null)
            {
                Console.WriteLine("no service " + args[1]);
                return 1;
            }
            // The status is read again after the call, so the line shows both the call's own
            // result and the state it left behind.
            bool bDone = (strCommand == "start") ? service.StartService() : service.StopService();
            Console.WriteLine(strCommand + " " + args[1] + ": " + bDone + ", now " + service.GetServiceStatus());
        }
        else if (strCommand == "watch")
        {
            // The list is kept so that the release loop below closes the same service objects that
            // were set watching here.
            List<BaseServiceClass> services = SystemControl.GetInstalledServices();
            foreach (BaseServiceClass service in services)
            {
                // For each service: the load hook, then its watch, then, for MediaGatewayService
                // alone, the file system watcher.
                service.DoWhenServiceManagerLoad();
                service.StartWatchService();
                if (service is MediaGatewayService)
                    ((MediaGatewayService)service).StartStartFileSysWather();
                Console.WriteLine("watching " + service.GetServiceName + ": " + service.GetServiceStatus());
            }
            Console.WriteLine("Press Enter to stop watching.");
            // Blocks until a line is read; the release loop runs only after that.
            Console.ReadLine();
            foreach (BaseServiceClass service in services)
            {
                // The closed hook runs before Release, mirroring the load-then-watch order above.
                service.DoWhenServiceManagerClosed();
                service.Release();
                Console.WriteLine("released " + service.GetServiceName + ": " + service.GetServiceStatus());
            }
        }
        else if (strCommand == "update" && args.Length > 1)
        {
            UpdaterApplication app = new UpdaterApplication();
            // The callback is registered before DoUpdate so that messages raised during the update
            // are printed; each prints the app name, the code and the message list joined by
            // spaces.
            app.Register_Callback(msg => Console.WriteLine(msg.m_strAppName + ": " + msg.m_nCode + " " + string.Join(" ", msg.m_lstMsg)));
            // Every argument after "update" is a target model, e.g. "update A B" adds A and B.
            app.m_lstTargetUpdateModel.AddRange(args.Skip(1));
            app.DoUpdate();
        }
        else if (strCommand == "setup" && args.Length == 2 && args[1] == "mg")
        {
            using (MediaGatewaySetupForm form = new MediaGatewaySetupForm())
            {
                // The tests show that MAX_LNG makes this form follow COMMON\Language and fall back
                // to Korean when it is unset.
                form.SetLanguage(LANGUAGE_TYPE.MAX_LNG);
                form.RegCallbackFunc(() =>
                {
                    // A null result means the entered values failed the form's checks, and the
                    // callback then returns false.
                    MediaGatewaySetupForm.MediaGatewayValues values = form.GetIPPortValue();
                    if (values != null)
                        Console.WriteLine(string.Join(" ", typeof(MediaGatewaySetupForm.MediaGatewayValues).GetFields().Select(f => f.Name + "=" + f.GetValue(values))));
                    return values != null;
                });
                form.ShowDialog();
            }
        }
        else if (strCommand == "setup" && args.Length == 2 && args[1] == "sm")
        {
            using (SystemManagerSetupForm form = new SystemManagerSetupForm())
            {
                // UNKNOWN takes the registry's language; the tests show this form falling back to
                // English when none is set.
                form.SetLanguage(LANGUAGE_TYPE.UNKNOWN);
                // The tests show GetValue as "port#sslport", e.g. "8080#9991".
                form.RegCallbackFunc(() => { Console.WriteLine(form.GetValue()); return true; });
                form.ShowDialog();
            }
        }
        else
        {
            Console.WriteLine("usage: Example.exe list | exes <component> | start <service> | stop <service> | watch | update <model>... | setup mg|sm");
            return 1;
        }
        return 0;
    }
}
