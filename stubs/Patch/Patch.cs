// Stand-in for an update's patch installer, which the update server hands out and the updater
// starts. Not the real thing: it installs nothing, it only records that it ran and with which
// arguments, one line a run, in PatchRan.txt beside itself.
using System;
using System.IO;

class Patch
{
    static void Main(string[] args)
    {
        // GetFullPath turns the backslashes of a path such as "C:\x\Patch.exe" into this system's separator.
        string strRecord = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(typeof(Patch).Assembly.Location)), "PatchRan.txt");
        File.AppendAllText(strRecord, "ran: " + string.Join(" ", args) + Environment.NewLine);
        Console.WriteLine("patch ran with: " + string.Join(" ", args));
    }
}
