// Stand-in for the Windows programs that the jobs start (CIDSetup.exe, the Visual C++ installers, httpd.exe,
// mysqld.exe, the packaged programs): installers and service registrations have no counterpart here, so it
// does nothing and exits 0. Copied as mysql.exe it runs the machine's MariaDB client with the same arguments,
// standard input and output.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

class WinProgram
{
    static int Main(string[] args)
    {
        if (Path.GetFileName(Assembly.GetEntryAssembly().Location).ToLower() != "mysql.exe") return 0;
        ProcessStartInfo si = new ProcessStartInfo("mysql", string.Join(" ", args.Select(a => "\"" + a + "\"")));
        si.UseShellExecute = false;
        Process p = Process.Start(si);
        p.WaitForExit();
        return p.ExitCode;
    }
}
