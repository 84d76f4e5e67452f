using System;
using System.Collections.Specialized;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;

namespace WindowsService1.MySvc
{
    public class IntegratedServiceInstaller
    {
        public void Install(string ServiceName, string DisplayName, string Description, ServiceAccount Account, ServiceStartMode StartMode)
        {
            InstallContext ctx;
            ServiceProcessInstaller spi = new ServiceProcessInstaller();
            ServiceInstaller si;
            string AssemblyPath;

            spi.Account = Account;
            si = new ServiceInstaller();
            ctx = new InstallContext();
            AssemblyPath = Process.GetCurrentProcess().MainModule.FileName;       // Get the full path of this process/assembly

            // With no path found, the context has no /assemblypath argument.
            if (AssemblyPath != null && AssemblyPath.Length > 0)
            {
                FileInfo fi = new FileInfo(AssemblyPath);                       // Get the directory info from this assembly
                string[] arg_Paths = { string.Format("/assemblypath={0}", fi.FullName) };    // Pass the assembly path to the service install to prevent windows from looping trying to relocate your exe
                ctx = new InstallContext("", arg_Paths);
            }
            si.Context = ctx;
            si.DisplayName = DisplayName;
            si.Description = Description;
            si.ServiceName = ServiceName;
            si.StartType = StartMode;
            // The account is taken from the parent process installer, so Parent must be set before
            // Install.
            si.Parent = spi;

            // Pass in an empty dictionary to the Install command
            ListDictionary s = new ListDictionary();

            // install the service as defined in this installer instance
            si.Install(s);

            // OpenSubKey returns null when the service key is absent; the resulting exception is
            // caught below and only printed, so Install still returns normally.
            using (RegistryKey oServiceKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + ServiceName, true))
            {
                try
                {
                    object oValue = oServiceKey.GetValue("ImagePath");
                    // ImagePath is written back with the value it already holds.
                    oServiceKey.SetValue("ImagePath", oValue);
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }
            }
        }

        public void Uninstall(string ServiceName)
        {
            InstallContext ctx;
            ServiceInstaller si;

            si = new ServiceInstaller();
            // Uninstall needs only ServiceName; the context logs to that fixed file.
            ctx = new InstallContext("c:\\install.log", null);
            si.Context = ctx;
            si.ServiceName = ServiceName;

            si.Uninstall(null);
        }
    }
}
