/*
 * Machine-level helpers: an identifier string built from WMI disk drive data, ending other
 * processes by name, and a one-second ping check for network access. CloseProcessByName skips the
 * calling process, so the close-all helpers can run from one of the named programs without ending
 * it.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;

namespace TELRAVIK.Infrastructure.IO
{
    public static class MachineUtil
    {
        public static string UniqueId()
        {
            string hds = null;
            string serialHD = null;

            // Every Win32_DiskDrive is visited. The result joins the Model of the first non-USB
            // drive with a fixed text that is set once any drive exists, as in "<model> - <text>".
            // With no drives it is " - ", and with only USB drives it starts with " - ".
            using (var hd = new ManagementObjectSearcher("Select * From Win32_DiskDrive"))
            {
                if (hd == null ||
                    hd.Get() == null)
                    return null;
                
                foreach (ManagementObject wmi_HD in hd.Get())
                {
                    if (hds == null)
                    {
                        hds = "Disco12345";
                    }

                    if (serialHD == null && wmi_HD["InterfaceType"].ToString().ToUpper() != "USB")
                    {
                        // Get the Model
                        serialHD = wmi_HD["Model"].ToString();
                    }

                    // Each WMI object is disposed as it is visited, and the searcher is disposed
                    // by the using block.
                    wmi_HD.Dispose();
                }
            }

            return $"{serialHD} - {hds}";
        }

        public static void CloseProcessByName(string name)
        {
            try
            {
                // GetProcessesByName matches the name without its .exe extension and returns an
                // empty array when no process has that name.
                Process[] processlist = Process.GetProcessesByName(name);

                if (processlist != null)
                {
                    var idCurrentProcess = Process.GetCurrentProcess().Id;
                    foreach (Process process in processlist)
                    {
                        if (process.Id != idCurrentProcess)
                        {
                            // Kill throws when a process has already exited or access is denied;
                            // the catch then ends the loop and swallows the error, so the
                            // remaining processes keep running.
                            process.Kill();
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        public static bool NetworkConnection()
        {
            try
            {
                // Sends one 32-byte echo request to a fixed host with a 1000 ms timeout and
                // returns true only on a Success reply. A PingException, such as a failed name
                // lookup, also returns false.
                Ping myPing = new Ping();
                String host = "google.com";
                byte[] buffer = new byte[32];
                int timeout = 1000;
                PingOptions pingOptions = new PingOptions();
                PingReply reply = myPing.Send(host, timeout, buffer, pingOptions);
                return (reply.Status == IPStatus.Success);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The three names are closed in this order, and each call skips the calling process.
        /// </summary>
        public static void CloseFormulationProcesses()
        {
            CloseProcessByName("TELRAVIK.Update.Presentation");
            CloseProcessByName("TELRAVIK.Formulation.WindowsService");
            CloseProcessByName("TELRAVIK.Formulation.Presentation");
        }

        public static void CloseITProcesses()
        {
            CloseProcessByName("TELRAVIK.IT.Presentation");
        }
    }
}
