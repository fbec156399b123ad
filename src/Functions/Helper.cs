/*
 * Groups unrelated static helpers for the client: network availability and MAC lookup, the system
 * volume's serial read through WMI, exception unwrapping and error logging through ServerClient,
 * culture-fixed date text, byte-size formatting and conversion, JSON parsing, and an update check.
 * Only the logging and update paths share anything: both take the innermost exception message from
 * GetExceptionInner. The update check is synchronous and blocks the calling thread on each HTTP
 * call until it answers or the 30-second timeout ends.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SybeFen.Functions.Enums;

namespace SybeFen.Functions
{
    public static class Helper
    {
        /// <summary>
        /// Waits at most the given seconds for a network and says whether there is one.
        /// </summary>
        public static async Task<bool> WaitNetworkAsync(int seconds = 1)
        {
            // The deadline uses local clock time. Polling every 100 ms lets the wait overrun by up
            // to one delay, and with seconds = 0 the loop never runs.
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!NetworkStatus() && DateTime.Now < until)
                await Task.Delay(100);
            // Checks once more after the loop, so the result is the state at the moment of return
            // rather than the reason the loop stopped.
            return NetworkStatus();
        }

        public static bool NetworkStatus() => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>
        /// Returns the separator-less hex text of the first up, non-loopback interface with a
        /// non-empty physical address, or null when none qualifies.
        /// </summary>
        public static string GetSystemMacId() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(mac => !string.IsNullOrEmpty(mac));

        /// <summary>
        /// Looser than GetSystemMacId: any interface with an address, whatever its state.
        /// </summary>
        public static string GetSystemMacIdRetry() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(mac => !string.IsNullOrEmpty(mac) && mac.Any(c => c != '0'));

        /// <summary>
        /// The serial of the system drive; throws where it can't be read.
        /// </summary>
        public static string GetDriveSerialNumber()
        {
            // The root of a path like C:\Windows\system32 is "C:\". Trimming the backslash gives
            // "C:", the form Win32_LogicalDisk uses for DeviceID.
            string drive = Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\');
            using (var disk = new ManagementObject($"win32_logicaldisk.deviceid=\"{drive}\""))
            {
                disk.Get();
                return disk["VolumeSerialNumber"].ToString();
            }
        }

        /// <summary>
        /// Follows InnerException to the last link and returns only that message, so the outer
        /// messages are dropped. A null argument throws.
        /// </summary>
        public static string GetExceptionInner(Exception e)
        {
            while (e.InnerException != null)
                e = e.InnerException;
            return e.Message;
        }

        public static string WriteCatchLog(Exception e, string method = "")
        {
            // Example: method "Sync" and an exception wrapping an inner "Disk full" give "[Sync] !
            // ==> Disk full". The same text is passed to ServerClient.ErrorTemp and returned.
            string message = $"[{method}] ! ==> {GetExceptionInner(e)}";
            ServerClient.ErrorTemp(message);
            return message;
        }

        /// <summary>
        /// Always uses the tr-TR culture's default pattern, whatever the machine's culture, and
        /// creates a new CultureInfo on each call.
        /// </summary>
        public static string DateCultureInfoTr(DateTime date) => date.ToString(new CultureInfo("tr-TR"));

        public static string FormatBytes(this long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            // Divides by 1024 until the size is below 1024 or the unit is TB. For example, 1536
            // gives 1.5 KB, shown as "1,5 KB" under a comma-decimal culture. Sizes past TB stay in
            // TB, and Math.Abs makes negative sizes scale the same way.
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return $"{size:0.##} {units[unit]}";
        }

        /// <summary>
        /// Subtracts the sub-second ticks and keeps Kind, so x.789 seconds and x.999 seconds both
        /// become x.000; the value always goes down.
        /// </summary>
        public static DateTime RoundMilliSecond(this DateTime date) =>
            new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond, date.Kind);

        /// <summary>
        /// StorageUnit's value is the power of 1024; reverse turns bytes into that unit.
        /// </summary>
        public static double ConvertStorageToBytes(long value, StorageUnit unit, bool reverse)
        {
            // Example: value 5 with a unit whose numeric value is 3 gives 5 × 1024^3 = 5368709120.
            // With reverse, 5368709120 gives 5. The result is a double, so very large values lose
            // exactness.
            double factor = Math.Pow(1024, (int)unit);
            return reverse ? value / factor : value * factor;
        }

        /// <summary>
        /// Parses the value's string form: a boxed true or the text "false" succeed, while null, 1
        /// or "yes" return false with result false.
        /// </summary>
        public static bool TryParseBool(this object value, out bool result) => bool.TryParse(value?.ToString(), out result);

        public static T ToObject<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        /// <summary>
        /// Asks the portal for the newest client version; when it is newer than this one, its
        /// installer is downloaded to the temp folder and started. Failures are only logged.
        /// </summary>
        public static void CheckAppVersionAndUpdate()
        {
            // Each async call is awaited with .Result, so failures arrive wrapped in an
            // AggregateException. The catch logs only the innermost message.
            try
            {
                using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                {
                    var response = http.PostAsync(ServerClient.ServerUrl + "Auth/GetAppVersion", null).Result;
                    dynamic data = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    string version = data?.version;
                    if (data?.status != true || string.IsNullOrEmpty(version) ||
                        Version.Parse(version) <= Assembly.GetExecutingAssembly().GetName().Version)
                        return;

                    string url = data.url;
                    // The file keeps the name from the URL's path and goes in the temp folder,
                    // overwriting any file of that name.
                    string installer = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
                    File.WriteAllBytes(installer, http.GetByteArrayAsync(url).Result);
                    ServerClient.ProgramTemp($"Yeni sürüm indirildi: {version}");
                    // Only launches the installer; this method neither waits for it nor exits the
                    // program.
                    Process.Start(installer);
                }
            }
            catch (Exception e)
            {
                ServerClient.ProgramTemp("Güncelleme kontrol edilemedi! (" + GetExceptionInner(e) + ")");
            }
        }
    }
}
