/*
 * Static helpers behind the service's IPC methods. They match installed store packages in HKLM to
 * a package family name, look up and activate LiteDB profiles, check export paths, and zip a
 * folder. They also write diagnostics files: a .reg dump of an HKLM key, the DNS servers of each
 * interface, and the output of ipconfig and route. The export writers all pass their target
 * through LocalPath and overwrite that file, and any exception they raise reaches the caller.
 * GetFullFilePathsFromPFN and ZipIt instead log the error and return what they have or false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Microsoft.Win32;
using TunnelClient.Storage.DBHelper;
using VPNCommon;

namespace VPNUtils
{
    /// <summary>
    /// Helpers of the service's IPC methods and of the UI: installed store apps, the profiles kept
    /// in LiteDB, the diagnostics export and the "last sync" text.
    /// </summary>
    public static class Utilities
    {
        private static readonly Log4Net Logger = Log4Net.GetLogger();
        private const string PublicAppType = "PUBLIC";
        private const string PackagePathValue = "Path";

        public static bool IsPublicApp(string type)
        {
            return string.Equals(type, PublicAppType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Install folders of the packages of a package family name ("Name_PublisherId"): the
        /// package repository keeps one key per full name, "Name_Version_Arch_Resource_PublisherId".
        /// </summary>
        public static List<string> GetFullFilePathsFromPFN(string packageFamilyName)
        {
            // The list is returned even after an exception, so it may hold only the packages found
            // before the failure.
            var paths = new List<string>();
            try
            {
                using (var packages = Registry.LocalMachine.OpenSubKey(Constants.MODERN_APP_INSTALL_REG))
                {
                    // A missing package repository key gives an empty array, and so an empty list.
                    foreach (var fullName in packages?.GetSubKeyNames() ?? new string[0])
                    {
                        var parts = fullName.Split('_');
                        if (parts.Length < 2 || !string.Equals(parts[0] + "_" + parts[parts.Length - 1], packageFamilyName, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        using (var package = packages.OpenSubKey(fullName))
                        {
                            var path = package?.GetValue(PackagePathValue) as string;
                            // A package whose Path value is empty or whose folder no longer exists
                            // on disk is left out.
                            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                            {
                                paths.Add(path);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(GetFullFilePathsFromPFN));
            }
            return paths;
        }

        public static Tuple<List<string>, string> GetProfileFriendlyNames()
        {
            return LiteDbHelper.Instance.GetAllProfileEndpointFriendlyNames();
        }

        /// <summary>
        /// Makes the profile of that friendly name the active one of the current profile type.
        /// </summary>
        public static bool SetActiveProfile(string profileFriendlyName)
        {
            var profileUuid = LiteDbHelper.Instance.GetProfileUuidByFriendlyName(profileFriendlyName);
            // An unknown or empty friendly name returns false without writing anything to the
            // database.
            if (string.IsNullOrEmpty(profileUuid))
            {
                Logger.WarnLog("SetActiveProfile: no profile named {0}", profileFriendlyName);
                return false;
            }
            return LiteDbHelper.Instance.SaveActiveProfile(profileUuid, Configuration.GetInstance().GetUserProfileEnabledFlag(), Util.GetDeviceUdid());
        }

        /// <summary>
        /// An absolute path with no ".." part.
        /// </summary>
        public static bool IsSafePath(string path)
        {
            try
            {
                // A relative path such as "logs\x" fails the rooted test. "C:\logs\..\x" fails
                // because one of its parts is "..". Path.GetFullPath throws on malformed input,
                // and the catch turns that into false.
                return !string.IsNullOrWhiteSpace(path) && Path.IsPathRooted(path) &&
                       !path.Split('\\', '/').Contains("..") && Path.GetFullPath(path) != null;
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(IsSafePath));
                return false;
            }
        }

        /// <summary>
        /// Writes the HKLM key with its values and subkeys in the .reg format of "reg export"; a
        /// missing key writes nothing.
        /// </summary>
        public static void ExportRegistry(string outFile, string hklmPath)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(hklmPath))
            {
                if (key == null)
                {
                    Logger.WarnLog("ExportRegistry: HKLM\\{0} not found", hklmPath);
                    return;
                }
                // The writer uses UTF-16 with a byte order mark, which is the encoding of version
                // 5.00 .reg files, and it replaces any existing file.
                using (var writer = new StreamWriter(LocalPath(outFile), false, Encoding.Unicode))
                {
                    writer.WriteLine("Windows Registry Editor Version 5.00");
                    WriteKey(writer, key);
                }
            }
        }

        /// <summary>
        /// Writes the key's values first and then recurses into each subkey, depth first, so every
        /// section header precedes its children's. key.Name is the full path beginning with
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        private static void WriteKey(TextWriter writer, RegistryKey key)
        {
            writer.WriteLine();
            writer.WriteLine("[{0}]", key.Name);
            foreach (var name in key.GetValueNames())
            {
                // DoNotExpandEnvironmentNames keeps %VAR% references as stored, so expandable
                // strings are exported unexpanded.
                var value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                // The unnamed default value is written as @, the .reg notation for it.
                writer.WriteLine("{0}={1}", string.IsNullOrEmpty(name) ? "@" : Quote(name), FormatValue(key.GetValueKind(name), value));
            }
            foreach (var subKeyName in key.GetSubKeyNames())
            {
                using (var subKey = key.OpenSubKey(subKeyName))
                {
                    WriteKey(writer, subKey);
                }
            }
        }

        private static string FormatValue(RegistryValueKind kind, object value)
        {
            switch (kind)
            {
                case RegistryValueKind.String:
                    return Quote(Convert.ToString(value));
                case RegistryValueKind.DWord:
                    // A DWORD comes back as a signed int, and the unchecked cast shows it as
                    // unsigned hex: -1 becomes dword:ffffffff and 255 becomes dword:000000ff.
                    return "dword:" + unchecked((uint)Convert.ToInt32(value)).ToString("x8");
                default:
                    // Multi-strings become UTF-16 text joined by NULs and ending in two NULs, a
                    // QWORD becomes its 8 bytes from BitConverter, and any other value, such as an
                    // expandable string, becomes UTF-16 text with one closing NUL.
                    var bytes = value is byte[] binary ? binary :
                                value is string[] lines ? Encoding.Unicode.GetBytes(string.Join("\0", lines) + "\0\0") :
                                value is long qword ? BitConverter.GetBytes(qword) :
                                Encoding.Unicode.GetBytes(value + "\0");
                    // Only Binary uses the bare hex: prefix. Other kinds carry their numeric kind
                    // in hex, so ExpandString (2) gives hex(2): and QWord (11) gives hex(b):.
                    return (kind == RegistryValueKind.Binary ? "hex:" : string.Format("hex({0:x}):", (int)kind)) + string.Join(",", bytes.Select(b => b.ToString("x2")));
            }
        }

        private static string Quote(string text)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again: a"b\c becomes "a\"b\\c".
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// The DNS server addresses of each network interface.
        /// </summary>
        public static void ExportDnsClientServerAddressInfo(string outFile)
        {
            var text = new StringBuilder();
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Each interface gets one line, and an interface with no DNS servers still appears
                // with nothing after its colon.
                text.AppendLine(networkInterface.Name + ": " + string.Join(", ", networkInterface.GetIPProperties().DnsAddresses));
            }
            File.WriteAllText(LocalPath(outFile), text.ToString());
        }

        /// <summary>
        /// The interfaces and their addresses, as ipconfig /all gives them.
        /// </summary>
        public static void ExportIpconfigAllInformation(string outFile)
        {
            ExportCommandOutput(outFile, "ipconfig", "/all");
        }

        /// <summary>
        /// The routing tables, as route print gives them.
        /// </summary>
        public static void ExportRoutePrintInformation(string outFile)
        {
            ExportCommandOutput(outFile, "route", "print");
        }

        private static void ExportCommandOutput(string outFile, string command, string arguments)
        {
            // Only standard output is redirected, so anything the command writes to standard error
            // is not saved.
            var startInfo = new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            using (var process = Process.Start(startInfo))
            {
                // Reading to the end before WaitForExit keeps the child from blocking on a full
                // output pipe while this thread waits for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                File.WriteAllText(LocalPath(outFile), output);
            }
        }

        public static bool ZipIt(string sourcePath, string exportPath)
        {
            try
            {
                // CreateFromDirectory throws when the source folder is missing or the archive file
                // already exists, and either case returns false.
                ZipFile.CreateFromDirectory(LocalPath(sourcePath), LocalPath(exportPath));
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(ZipIt));
                return false;
            }
        }

        /// <summary>
        /// The callers join file names with a backslash, which is no separator where the directory
        /// separator is '/'.
        /// </summary>
        private static string LocalPath(string path)
        {
            // Where the separator is already a backslash, the path comes back unchanged.
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// How long ago, as a count and a resource key of the UI ("5 MinutesAgo"), or a key alone
        /// ("AMinuteAgo", "Yesterday").
        /// </summary>
        public static string ToRelativeDatetime(this DateTime dateTime)
        {
            // The input is compared with local time, and a future time gives a negative span that
            // falls into the first case.
            var span = DateTime.Now - dateTime;
            if (span.TotalSeconds < 2)
            {
                return "ASecondAgo";
            }
            if (span.TotalMinutes < 1)
            {
                return string.Format("{0} SecondsAgo", (int)span.TotalSeconds);
            }
            if (span.TotalMinutes < 2)
            {
                return "AMinuteAgo";
            }
            if (span.TotalHours < 1)
            {
                // A 90-second span has TotalMinutes 1.5 and was caught above as AMinuteAgo. A
                // 150-second span reaches this line and gives "2 MinutesAgo".
                return string.Format("{0} MinutesAgo", (int)span.TotalMinutes);
            }
            if (span.TotalHours < 2)
            {
                return "AHourAgo";
            }
            if (span.TotalDays < 1)
            {
                return string.Format("{0} HoursAgo", (int)span.TotalHours);
            }
            if (span.TotalDays < 2)
            {
                return "Yesterday";
            }
            if (span.TotalDays < 30)
            {
                return string.Format("{0} DaysAgo", (int)span.TotalDays);
            }
            if (span.TotalDays < 60)
            {
                return "AMonthAgo";
            }
            if (span.TotalDays < 365)
            {
                // Months are counted as 30 days, so 100 days gives "3 MonthsAgo", while 45 days
                // was caught above as AMonthAgo.
                return string.Format("{0} MonthsAgo", (int)(span.TotalDays / 30));
            }
            // Years are counted as 365 days, so 800 days gives "2 YearsAgo".
            return span.TotalDays < 730 ? "AYearAgo" : string.Format("{0} YearsAgo", (int)(span.TotalDays / 365));
        }
    }
}
