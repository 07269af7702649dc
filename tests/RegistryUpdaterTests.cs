/*
 * Tests RegistryUpdater.AddPrintableCal against the real current-user and local-machine registry
 * hives and the real Program Files (x86) folder. The constructor runs before each test and records
 * whether the folder exists. For each key path a test may touch, it also records the shortest
 * prefix that is still missing. Dispose then deletes only those prefixes, and the folder if it was
 * new. One test creates the folder, a foreign add-in key and the InstallRoot key, then checks two
 * runs of the updater; the other runs it without creating anything.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace AddPrintableCal.Tests
{
    /// <summary>
    /// Calls RegistryUpdater as the window and the silent run do. Both tests share the install
    /// folder and the keys, so they stay in one class, which xunit runs one test at a time; each
    /// removes afterwards only the folder and the keys that were absent before it.
    /// </summary>
    public class RegistryUpdaterTests : IDisposable
    {
        private static readonly string[] Programs = { "Excel", "Word", "PowerPoint" };
        private const string OfficeKey = @"Software\Microsoft\Office\";
        private const string InstallRootKey = @"SOFTWARE\Microsoft\Office\12.0\Common\InstallRoot";
        private const string OtherAddinKey = OfficeKey + @"Excel\Addins\OtherAddin";

        private readonly string pcalPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"PribeDex\PrintableCal");
        private readonly bool folderExisted;
        private readonly string[] userKeysMade;
        private readonly string machineKeyMade;

        public RegistryUpdaterTests()
        {
            folderExisted = Directory.Exists(pcalPath);
            // Takes one entry per program's add-in key plus one for the foreign add-in, four in
            // all; each is the first missing prefix or null.
            userKeysMade = Programs.Select(program => FirstAbsent(Registry.CurrentUser, AddinKey(program)))
                .Append(FirstAbsent(Registry.CurrentUser, OtherAddinKey)).ToArray();
            machineKeyMade = FirstAbsent(Registry.LocalMachine, InstallRootKey);
        }

        [Fact]
        public void AddsTheAddinForEachProgramAndKeepsOtherAddins()
        {
            Directory.CreateDirectory(pcalPath);
            using (RegistryKey other = Registry.CurrentUser.CreateSubKey(OtherAddinKey))
            {
                other.SetValue("FriendlyName", "Other");
            }
            // Only the key's existence is set up here, so the handle is closed at once.
            Registry.LocalMachine.CreateSubKey(InstallRootKey).Close();

            // The second run repeats the call over keys that already exist and must give the same
            // report and the same values.
            for (int run = 0; run < 2; run++)
            {
                // The expected text is one success line per program, in the order Excel, Word,
                // PowerPoint, each ending in Environment.NewLine.
                Assert.Equal(string.Concat(Programs.Select(program => $"PrintableCal has been successfully added to {program}.{Environment.NewLine}")),
                             RegistryUpdater.AddPrintableCal());
                foreach (string program in Programs)
                {
                    using (RegistryKey addin = Registry.CurrentUser.OpenSubKey(AddinKey(program)))
                    {
                        Assert.False(string.IsNullOrEmpty((string)addin.GetValue("Description")));
                        Assert.Equal("PrintableCal", addin.GetValue("FriendlyName"));
                        // GetValue returns a boxed int for a DWORD, so this compares numbers, and
                        // the next line rules out a string value.
                        Assert.Equal(3, addin.GetValue("LoadBehavior"));
                        Assert.Equal(RegistryValueKind.DWord, addin.GetValueKind("LoadBehavior"));
                        Assert.Equal($@"file:///{pcalPath}\PrintableCal{program}.vsto|vstolocal", addin.GetValue("Manifest"));
                    }
                }
                using (RegistryKey other = Registry.CurrentUser.OpenSubKey(OtherAddinKey))
                {
                    Assert.Equal("Other", other.GetValue("FriendlyName"));
                }
            }
        }

        [Fact]
        public void ReportsNotDetectedAndWritesNothingWithoutTheInstallFolder()
        {
            Assert.Equal("PrintableCal was not detected. Please make sure PrintableCal has been installed. You can download the PrintableCal installer at https://www.calendar-vendor.example." + Environment.NewLine,
                         RegistryUpdater.AddPrintableCal());
            foreach (string program in Programs)
            {
                Assert.Null(Registry.CurrentUser.OpenSubKey(AddinKey(program)));
            }
        }

        public void Dispose()
        {
            // The folder is removed only when this test instance created it.
            if (!folderExisted && Directory.Exists(pcalPath))
            {
                Directory.Delete(pcalPath, true);
            }
            foreach (string key in userKeysMade.Where(key => key != null))
            {
                // Passing false means no exception when the key was never made, as in the
                // not-detected test.
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
            if (machineKeyMade != null)
            {
                Registry.LocalMachine.DeleteSubKeyTree(machineKeyMade, false);
            }
        }

        private static string AddinKey(string program)
        {
            return OfficeKey + program + @"\Addins\PrintableCal";
        }

        /// <summary>
        /// Returns the shortest leading part of the path that is not a key yet, or null when the
        /// whole path already is one.
        /// </summary>
        private static string FirstAbsent(RegistryKey root, string path)
        {
            string[] parts = path.Split('\\');
            // For Software\Microsoft\Office\Excel\Addins\PrintableCal, it tries Software, then
            // Software\Microsoft, and so on. If Addins is missing it returns the prefix ending
            // there, so deleting that tree removes everything created beneath it.
            for (int count = 1; count <= parts.Length; count++)
            {
                string part = string.Join(@"\", parts.Take(count));
                using (RegistryKey key = root.OpenSubKey(part))
                {
                    if (key == null)
                    {
                        return part;
                    }
                }
            }
            return null;
        }
    }
}
