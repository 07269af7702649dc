/*
 * Registers a desktop add-in with Excel, Word and PowerPoint for the current user by writing
 * per-user registry keys, then returns a status text for display. It first checks that the
 * add-in's folder exists under the x86 Program Files folder. It then picks a load-behavior number
 * from whether a machine-wide Office 12.0 key is present, and writes the same four values under
 * each application's Addins key. Every outcome, including exceptions, ends up as lines in the
 * returned string instead of being thrown.
 */
using Microsoft.Win32;
using System;
using System.Text;
using System.IO;

namespace AddPrintableCal
{
    public static class RegistryUpdater
    {
        /// <summary>
        /// Returns one line per application, a single not-detected line, or an error block; all
        /// exceptions are caught, so callers can show the result directly.
        /// </summary>
        public static string AddPrintableCal()
        {
            StringBuilder returnMessage = new StringBuilder();
            try
            {
                string appRootPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                string pcalPath = Path.Combine(appRootPath, @"PribeDex\PrintableCal");

                // A missing folder stops the method before any registry write.
                if (!Directory.Exists(pcalPath))
                {
                    returnMessage.AppendLine("PrintableCal was not detected. Please make sure PrintableCal has been installed. You can download the PrintableCal installer at https://www.calendar-vendor.example.");                
                }
                else
                {
                    // This default is kept only when the lookup below returns null.
                    int loadBehavior = 16;
                    // GetValue returns null when the key itself is missing; if the key exists but
                    // has no Path value, the "" default is returned, which still selects 3.
                    object officeInstallRootPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\12.0\Common\InstallRoot", "Path", "");

                    if (officeInstallRootPath != null)
                    {
                        loadBehavior = 3;
                    }

                    // Open Base Registry Key
                    using RegistryKey rkBase = Registry.CurrentUser.OpenSubKey("Software\\Microsoft", true) ?? Registry.CurrentUser.CreateSubKey("Software\\Microsoft");
                    using RegistryKey rkBaseOffice = rkBase.OpenSubKey("Office", true) ?? rkBase.CreateSubKey("Office");
                    using RegistryKey rkOfficeExcel = rkBaseOffice.OpenSubKey("Excel", true) ?? rkBaseOffice.CreateSubKey("Excel");
                    using RegistryKey rkOfficeWord = rkBaseOffice.OpenSubKey("Word", true) ?? rkBaseOffice.CreateSubKey("Word");
                    using RegistryKey rkOfficePowerPoint = rkBaseOffice.OpenSubKey("PowerPoint", true) ?? rkBaseOffice.CreateSubKey("PowerPoint");

                    using RegistryKey rkOfficeExcelAddins = rkOfficeExcel.OpenSubKey("Addins", true) ?? rkOfficeExcel.CreateSubKey("Addins");
                    using RegistryKey rkOfficeWordAddins = rkOfficeWord.OpenSubKey("Addins", true) ?? rkOfficeWord.CreateSubKey("Addins");
                    using RegistryKey rkOfficePowerPointAddins = rkOfficePowerPoint.OpenSubKey("Addins", true) ?? rkOfficePowerPoint.CreateSubKey("Addins");

                    // The three blocks differ only in target key, manifest file name and message;
                    // each creates or opens the add-in's subkey and overwrites its four values, so
                    // a rerun replaces the earlier values.
                    if (rkOfficeExcelAddins != null)
                    {
                        using RegistryKey rkAddin = rkOfficeExcelAddins.CreateSubKey("PrintableCal");
                        rkAddin.SetValue("Description", "Easily create and customize printable calendars that can include data from a variety of sources.");
                        rkAddin.SetValue("FriendlyName", "PrintableCal");
                        rkAddin.SetValue("LoadBehavior", loadBehavior);
                        rkAddin.SetValue("Manifest", @"file:///" + pcalPath + @"\PrintableCalExcel.vsto|vstolocal");
                        returnMessage.AppendLine("PrintableCal has been successfully added to Excel.");
                    }
                    else
                    {
                        returnMessage.AppendLine("Unable to add PrintableCal to Excel. Please ensure Excel 2007 or later has been installed.");
                    }

                    if (rkOfficeWordAddins != null)
                    {
                        using RegistryKey rkAddin = rkOfficeWordAddins.CreateSubKey("PrintableCal");
                        rkAddin.SetValue("Description", "Easily create and customize printable calendars that can include data from a variety of sources.");
                        rkAddin.SetValue("FriendlyName", "PrintableCal");
                        rkAddin.SetValue("LoadBehavior", loadBehavior);
                        rkAddin.SetValue("Manifest", @"file:///" + pcalPath + @"\PrintableCalWord.vsto|vstolocal");
                        returnMessage.AppendLine("PrintableCal has been successfully added to Word.");
                    }
                    else
                    {
                        returnMessage.AppendLine("Unable to add PrintableCal to Word. Please ensure Word 2007 or later has been installed.");
                    }

                    // PowerPoint is handled last, so the returned text lists the applications in
                    // the fixed order Excel, Word, PowerPoint.
                    if (rkOfficePowerPointAddins != null)
                    {
                        using RegistryKey rkAddin = rkOfficePowerPointAddins.CreateSubKey("PrintableCal");
                        rkAddin.SetValue("Description", "Easily create and customize printable calendars that can include data from a variety of sources.");
                        rkAddin.SetValue("FriendlyName", "PrintableCal");
                        rkAddin.SetValue("LoadBehavior", loadBehavior);
                        rkAddin.SetValue("Manifest", @"file:///" + pcalPath + @"\PrintableCalPowerPoint.vsto|vstolocal");
                        returnMessage.AppendLine("PrintableCal has been successfully added to PowerPoint.");
                    }
                    else
                    {
                        returnMessage.AppendLine("Unable to add PrintableCal to PowerPoint. Please ensure PowerPoint 2007 or later has been installed.");
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in any step ends processing; lines already appended for earlier
                // applications stay, followed by this block with the exception message.
                returnMessage.AppendLine($"An error occurred. Please contact support@calendar-vendor.example for assistance.{Environment.NewLine}" +
                                         $"{Environment.NewLine}Error details:" +
                                         $"{Environment.NewLine}{ex.Message}");
            }
            return returnMessage.ToString();
        }
    }
}
