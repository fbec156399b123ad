/*
 * Startup sequence of the Windows Forms client. It logs progress, waits for the network, closes
 * any other running copy of SybeFen, and checks for an app update. It then reads a saved token
 * from the current user's registry. If a token is found, it fills AuthData with the token, MAC
 * address and drive serial, and a failure in any of these lookups is only logged. Finally it runs
 * the CloudService form when Login.IsLogin is true and the Login form otherwise, and logs any
 * exception that escapes either one.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using SybeFen.Functions;
using SybeFen.Models;

namespace SybeFen
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs the UI thread to be in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ServerClient.ProgramTemp("=======================================================================");
            ServerClient.ProgramTemp("Program Başlangıç");

            // .Result blocks the startup thread until the wait finishes, and the returned value is
            // discarded.
            _ = Helper.WaitNetworkAsync(2).Result;
            var uyariSayisi = 1;
            // Loops while more than one process named SybeFen exists, so only this instance is
            // left running.
            while (Process.GetProcessesByName("SybeFen").Length > 1)
            {
                // The last other process by name is closed; this instance is never picked. When the
                // other copy has gone by itself, the loop comes round again.
                var proc = Process.GetProcessesByName("SybeFen").LastOrDefault(p => p.Id != Process.GetCurrentProcess().Id);
                if (proc == null || proc.Id == Process.GetCurrentProcess().Id) continue;

                ServerClient.ProgramTemp($"Açık Program Var! Kapatılmaya Çalışılıyor Deneme:({uyariSayisi})");
                // CloseMainWindow only asks the window to close, and HasExited is read right after
                // it with no wait, so a copy that needs time to close is killed.
                proc.CloseMainWindow();

                if (!proc.HasExited)
                {
                    ServerClient.ProgramTemp($"Program Belirtilen Sürede Kapanmadı! Zorla Kapatılıyor... Deneme:({uyariSayisi})");
                    proc.Kill();
                }
                // A killed copy stays listed until it has exited, so it is waited for (Mono's
                // WaitForExit does not wait for a process it did not start).
                System.Threading.SpinWait.SpinUntil(() => proc.HasExited, 10_000);

                // The counter only numbers the attempts in the log messages.
                uyariSayisi++;
            }

            // The network is waited for again, after the process cleanup and before the update
            // check.
            _ = Helper.WaitNetworkAsync(2).Result;

            Helper.CheckAppVersionAndUpdate();

            // Registry.GetValue returns null when the key or the value is missing; a value stored
            // as a type other than string would make the cast throw.
            var token = (string)Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\CloudService\\", "Token", null);
            ServerClient.ProgramTemp(string.IsNullOrEmpty(token) ? "giriş yok" : "giriş var");

            if (!string.IsNullOrEmpty(token))
            {
                AuthData.Token = token;
                try
                {
                    // If this returns empty, or throws, GetSystemMacIdRetry is tried. If the retry
                    // also throws, MacAddress keeps its earlier value.
                    AuthData.MacAddress = Helper.GetSystemMacId();
                    if (string.IsNullOrEmpty(AuthData.MacAddress))
                        AuthData.MacAddress = Helper.GetSystemMacIdRetry();
                    ServerClient.ProgramTemp(string.IsNullOrEmpty(AuthData.MacAddress) ? "1. mac adresi alınamadı" : "mac alındı: " + AuthData.MacAddress);
                }
                catch (Exception)
                {
                    try
                    {
                        ServerClient.ProgramTemp("1. mac adresi alınamadı");
                        AuthData.MacAddress = Helper.GetSystemMacIdRetry();
                    }
                    catch (Exception)
                    {
                        ServerClient.ProgramTemp("2. mac adresi alınamadı");
                    }
                }
                try
                {
                    // A failure here leaves DriveSerialNumber unset and is only logged.
                    AuthData.DriveSerialNumber = Helper.GetDriveSerialNumber();
                }
                catch (Exception e)
                {
                    ServerClient.ProgramTemp("Failed to get SNumber");
                }
            }

            _ = Helper.WaitNetworkAsync(2).Result;

						// Login
						var login = new Login();

            ServerClient.ProgramTemp("Login Kontrol Başladı");

            try
            {
                // Application.Run blocks until the chosen form closes, and Main ends after that,
                // so only one of the two forms ever runs.
                if (Login.IsLogin)
                {
                    ServerClient.ProgramTemp("Login Açık");
                    Application.Run(new CloudService());
                }
                else
                {
                    ServerClient.ProgramTemp("Login Kapalı");
                    Application.Run(new Login());
                }
            }
            catch (Exception e)
            {
                // Exceptions from either form's message loop end up here and are logged, after
                // which Main returns and the process exits.
                ServerClient.ProgramTemp("Program does not initialize! (" + Helper.GetExceptionInner(e) + ")");
            }
        }


    }
}
