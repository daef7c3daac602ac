/*
 * Implements a COM add-in for the Office hosts (Outlook, Word, Excel, PowerPoint) that files the
 * current mail, item, document or attachment into a fresh numbered subfolder of a working folder
 * and then starts an external program with the saved file's path. OnConnection stores the host
 * application object, and GetCustomUI and the button handlers test its type to choose the ribbon
 * XML and a host-specific branch. Settings live in the registry under HKLM (machine defaults) and
 * HKCU (per-user overrides); GetSettingValue reads them and UpdateSettingValue writes them, and
 * the ribbon checkbox callbacks cache two of them in the AutoSendTo and MoveUploadedEmails fields.
 * Items_ItemAdd uses those cached flags to tag, save and optionally move each added mail, while
 * the ribbon buttons file, print or extract attachments on demand. OnBeginShutdown detaches the
 * ItemAdd handler and releases the COM references kept in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Extensibility;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.IO;
using System.Management;
using Microsoft.Win32;
using System.ComponentModel;
using System.Security;
using Exception = System.Exception;
namespace ZallaRix
{
    [GuidAttribute("50e3b305-23cb-4e4a-8df2-8985b479b830"), ProgIdAttribute("ZallaRix.Connect")]
    public partial class Connect : Object, Extensibility.IDTExtensibility2, Microsoft.Office.Core.IRibbonExtensibility
    {

        /// <summary>
        /// Ribbon UI object handed to ribbonLoaded by the host, kept so the ribbon can be refreshed
        /// later; stays null until the ribbon has loaded.
        /// </summary>
        private Microsoft.Office.Core.IRibbonUI myRibbon = null;
        /// <summary>
        /// Cached on/off state of the auto-send checkbox, held as the string "True" or "False".
        /// Items_ItemAdd files added mail only when it equals "True" exactly, and the checkbox
        /// getPressed callback reads it back; null behaves like "False" in both places.
        /// </summary>
        private string AutoSendTo = null;
        /// <summary>
        /// Cached on/off state of the move-after-filing checkbox, also held as "True"/"False". The
        /// filing paths compare it in lower case, so it must be non-null before any of them runs;
        /// the ribbon onAction callback keeps it in step with the registry.
        /// </summary>
        private string MoveUploadedEmails = null;
        /// <summary>
        /// Folder identifier that can be passed as nFolder to the SHGetSpecialFolderPath import at
        /// the end of the class.
        /// </summary>
        public const int CSIDL_PERSONAL = 0x0005;
        /// <summary>
        /// Root folder under which GetSettingValue("MyDataIn") creates the numbered subfolders; it
        /// must name an existing directory, because DirectoryInfo.GetDirectories throws otherwise.
        /// </summary>
        private string myWorkingFolder = null;
        /// <summary>
        /// Path of the external program started with each saved file; every call passes "/a" plus
        /// the quoted file path, and the Word and Excel paths also pass "/r" with the document's
        /// previous path.
        /// </summary>
        private string myOrganisetFileNamePath = null;
        /// <summary>
        /// Host application object from OnConnection. Its runtime type (Outlook, Word, Excel or
        /// PowerPoint Application) selects the branch in GetCustomUI and in the button handlers; it
        /// is released and set to null in OnBeginShutdown.
        /// </summary>
        private object MyApplicationObject = null;
        /// <summary>
        /// The Sent Items folder. Items_ItemAdd assigns it, and nordetraButton_Click reads it to
        /// find or create the sent-side subfolder and to decide where a filed mail is moved.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MAPIFolder MySentItemsFolder = null;
        /// <summary>
        /// Outlook Items collection whose ItemAdd event feeds Items_ItemAdd; OnBeginShutdown
        /// unsubscribes ItemEvent from it before releasing it.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Items m_Items = null;
        /// <summary>
        /// Delegate attached to m_Items.ItemAdd. The same instance must be used to unsubscribe,
        /// which is why it is kept in a field.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.ItemsEvents_ItemAddEventHandler ItemEvent = null;
        /// <summary>
        /// Add-in instance object passed to OnConnection, stored as received.
        /// </summary>
        private object addInInstance = null;

        #region RibbonBar

        /// <summary>
        /// COM creates the add-in through its ProgId, which needs this public parameterless
        /// constructor; all setup happens later in OnConnection.
        /// </summary>
        public Connect()
        {
        }

        /// <summary>
        /// Chooses the ribbon XML by host type; the RibbonID argument is not consulted, so every
        /// ribbon the host asks for gets the same markup. Word and Excel share one resource, and
        /// any other host, PowerPoint included, gets null and so no custom ribbon. The type test
        /// relies on OnConnection having stored the host first.
        /// </summary>
        string Microsoft.Office.Core.IRibbonExtensibility.GetCustomUI(string RibbonID)
        {
            // If Outlook Application is the active application, use the Outlook Menu.
            if (MyApplicationObject is Microsoft.Office.Interop.Outlook.Application)
                return GetResource("customUIOutlook.xml");

            // ElseIf Excel Application is the active application, use the Excel Menu.
            else if (MyApplicationObject is Microsoft.Office.Interop.Excel.Application)
                return GetResource("customUIWordExcelPowerpoint.xml");

            // ElseIf Word Application is the active application, use the Word Menu.
            else if (MyApplicationObject is Microsoft.Office.Interop.Word.Application)
                return GetResource("customUIWordExcelPowerpoint.xml");

            else
                return null;
        }

        /// <summary>
        /// Returns the text of the first embedded resource whose manifest name ends with
        /// resourceName, or null when none matches.
        /// </summary>
        private string GetResource(string resourceName)
        {
            // This function reads and returns the content of the associated XML file

            Assembly asm = Assembly.GetExecutingAssembly();

            // Manifest resource names carry a namespace or folder prefix, so matching by suffix
            // lets callers pass only the file name, for example "customUIOutlook.xml".
            foreach (string resname in asm.GetManifestResourceNames())
            {
                if (resname.EndsWith(resourceName))
                {
                    // The stream comes from the assembly manifest and is read to the end in one
                    // go; closing the reader also closes that stream.
                    StreamReader resourceReader =
                        new StreamReader(asm.GetManifestResourceStream(resname));

                    string resource = resourceReader.ReadToEnd();
                    resourceReader.Close();

                    return resource;
                }
            }
            //  Resource not found
            return null;
        }
        #endregion

        #region IDTExtensibility2 Members
        /// <summary>
        /// Called by the host when the add-in loads; everything else depends on MyApplicationObject
        /// being set here.
        /// </summary>
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            // Save the host application
            MyApplicationObject = application;
            addInInstance = addInInst;

            // The host raises OnStartupComplete only for add-ins loaded during its own startup;
            // when the add-in is loaded later (for example enabled by the user) the call is made
            // here so the same setup still runs.
            if (connectMode != ext_ConnectMode.ext_cm_Startup)
                OnStartupComplete(ref custom);
        }

        /// <summary>
        /// Resolves a named setting to a string, creating folders as a side effect for the folder
        /// names. Folder settings build on one another: DataIn, DataOut and LostAndFound sit under
        /// WorkingFolderLocation, which falls back to DefaultWorkingFolderLocation. Unknown names
        /// return null; ProgramLocation throws when it cannot be resolved.
        /// </summary>
        public string GetSettingValue(string settingName)
        {
            string result = null;
            if (settingName == "MyDataIn")
            {
                // MyDataIn creates and returns the next unused numbered subfolder of
                // myWorkingFolder, so each filed item gets its own folder and two items with the
                // same subject never overwrite each other.
                DirectoryInfo di = new DirectoryInfo(myWorkingFolder);

                List<DirectoryInfo> dirs = di.GetDirectories().ToList();
                string myFolder = null;
                if (dirs.Count == 0)
                    myFolder = Path.Combine(myWorkingFolder, "1");
                else
                {
                    long n = 0;
                    // Numeric names are compared as strings, so they are first left-padded with
                    // zeros to the longest numeric name. Example: "1", "2", "10" and "abc" give
                    // maxlen 2; padded "01", "02", "10" sort descending to "10", whereas unpadded
                    // "2" would sort above "10".
                    int maxlen = dirs.Where(p => long.TryParse(p.Name, out n)).Select(x => x.Name.Length).DefaultIfEmpty(0).Max();
                    // Only names that parse as long take part, so folders such as "abc" never
                    // affect numbering; the out variable n is a throwaway.
                    DirectoryInfo d = dirs.Where(p => long.TryParse(p.Name, out n)).OrderByDescending(x => x.Name.PadLeft(maxlen, '0')).FirstOrDefault();
                    // d is null when subfolders exist but none is numeric, which starts numbering
                    // at "1" just like an empty root.
                    if (d == null)
                        myFolder = Path.Combine(myWorkingFolder, "1");
                    else
                    {
                        // Safe to parse because the filter accepted this name with long.TryParse;
                        // continuing the example, "10" becomes 11 and the folder "11" is returned.
                        long value = long.Parse(d.Name);
                        value++;
                        myFolder = Path.Combine(myWorkingFolder, value.ToString());
                    }
                }
                // CreateDirectory does nothing when the folder already exists, so two calls racing
                // for the same number end up sharing one folder.
                System.IO.Directory.CreateDirectory(myFolder);
                return myFolder;
            }

            else if (settingName == "DataIn")
            {
                // Each of these three subfolders is created on first request, so callers always
                // receive an existing directory.
                string workingFolder = GetSettingValue("WorkingFolderLocation");
                workingFolder = Path.Combine(workingFolder, "DataIn");
                if (!System.IO.Directory.Exists(workingFolder))
                    System.IO.Directory.CreateDirectory(workingFolder);

                return workingFolder;
            }
            else if (settingName == "DataOut")
            {
                // DataOut is also the reference folder for the Word and Excel "flagged" test in
                // nordetraButton_Click, and requesting it there creates it.
                string workingFolder = GetSettingValue("WorkingFolderLocation");
                workingFolder = Path.Combine(workingFolder, "DataOut");
                if (!System.IO.Directory.Exists(workingFolder))
                    System.IO.Directory.CreateDirectory(workingFolder);

                return workingFolder;
            }
            else if (settingName == "LostAndFound")
            {
                // Same pattern as DataIn and DataOut, under the name LostAndFound.
                string workingFolder = GetSettingValue("WorkingFolderLocation");
                workingFolder = Path.Combine(workingFolder, "LostAndFound");
                if (!System.IO.Directory.Exists(workingFolder))
                    System.IO.Directory.CreateDirectory(workingFolder);

                return workingFolder;
            }
            else if (settingName == "DefaultWorkingFolderLocation")
            {
                // Machine-wide default for the working folder, read from HKLM. A 64-bit process
                // (IntPtr.Size 8) reads the Wow6432Node path explicitly, where values written by a
                // 32-bit setup are stored.
                RegistryKey rk;
                rk = Registry.LocalMachine;
                string registryLocation = @"SOFTWARE\nordetra";

                // Check if we are using 64 bit.
                if (IntPtr.Size == 8)
                    registryLocation = @"SOFTWARE\Wow6432Node\nordetra";

                //Default is LocalApplicationData
                string reg = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // ExecuteKey rights only allow reading. When the key is missing OpenSubKey returns
                // null, the null-conditional read yields null and the LocalApplicationData default
                // stands.
                using (RegistryKey rsub = rk.OpenSubKey(registryLocation, System.Security.AccessControl.RegistryRights.ExecuteKey))
                {
                    // A present but empty value also keeps the default, because only a non-empty
                    // string replaces reg.
                    object passwordObj = rsub?.GetValue("DefaultWorkingFolderLocation");
                    if (passwordObj != null)
                    {
                        // If found, return the registry value.
                        if (passwordObj.ToString() != "")
                            reg = passwordObj.ToString();
                        rsub.Close();
                    }
                }
                // The value is returned as stored, so it may be a token such as "%MyDocuments%";
                // WorkingFolderLocation expands the tokens.
                return reg;
            }
            else if (settingName == "WorkingFolderLocation")
            {
                // Per-user working folder from HKCU, falling back to the machine default. The
                // default is read before the user key so it is ready when the user value is
                // missing or empty.
                RegistryKey rk;
                rk = Registry.CurrentUser;
                string registryLocation = @"SOFTWARE\nordetra";
                string defaultreg = GetSettingValue("DefaultWorkingFolderLocation");
                string reg = null;

                // The user key is opened with read rights only; a missing key or empty value
                // leaves reg null.
                using (RegistryKey rsub = rk.OpenSubKey(registryLocation, System.Security.AccessControl.RegistryRights.ExecuteKey))
                {
                    object passwordObj = rsub?.GetValue("WorkingFolderLocation");
                    if (passwordObj != null)
                    {
                        // If found, return the registry value.
                        if (passwordObj.ToString() != "")
                            reg = passwordObj.ToString();
                        rsub.Close();
                    }
                }
                // Example: no HKCU value and an HKLM value "%ApplicationData%" gives reg
                // "%ApplicationData%", which the next step expands.
                if (reg == null)
                    reg = defaultreg;

                // Only these three exact, case-sensitive tokens are expanded; any other value,
                // such as "D:\Files", is used as a literal path.
                if (reg == "%MyDocuments%")
                    reg = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                else if (reg == "%ApplicationData%")
                    reg = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                else if (reg == "%LocalApplicationData%")
                    reg = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // The returned folder always ends in "MyNordetra". Example: "%MyDocuments%"
                // becomes <Documents>\MyNordetra. This path is not created here. The DataIn,
                // DataOut and LostAndFound branches create their subfolders.
                return Path.Combine(reg, "MyNordetra");
            }
            else if (settingName == "ProgramLocation")
            {
                // Reads the program folder from the HKLM key (Wow6432Node on a 64-bit process).
                // Unlike the other settings this has no fallback: a missing value or a folder that
                // does not exist throws, so callers must handle the exception.
                RegistryKey rk;
                rk = Registry.LocalMachine;
                string registryLocation = @"SOFTWARE\nordetra";

                // Check if we are using 64 bit.
                if (IntPtr.Size == 8)
                    registryLocation = @"SOFTWARE\Wow6432Node\nordetra";
                using (RegistryKey rsub = rk.OpenSubKey(registryLocation, false))
                {
                    object passwordObj = rsub?.GetValue("ProgramLocation");

                    // The key is closed before the value is used; the using block closes it again
                    // on exit, which is harmless.
                    if (passwordObj != null)
                    {
                        rsub.Close();
                        result = passwordObj.ToString();

                        // Check that foldet does exist
                        if (!System.IO.Directory.Exists(result))
                            throw new Exception("ProgramLocation does not exist");
                    }
                    else
                        throw new Exception("Unable to find ProgramLocation");

                }
                return result;
            }
            else if (settingName == "DefaultPushOutgoingEmailToNordetra")
            {
                // Machine default for auto-send, normalised to "True" or "False": only the exact
                // string "True" counts as on, and a missing key or value gives "False".
                RegistryKey rk;
                rk = Registry.LocalMachine;
                string registryLocation = @"SOFTWARE\nordetra";

                // Check if we are using 64 bit.
                if (IntPtr.Size == 8)
                    registryLocation = @"SOFTWARE\Wow6432Node\nordetra";
                using (RegistryKey rsub = rk.OpenSubKey(registryLocation, false))
                {
                    object passwordObj = rsub?.GetValue("DefaultPushOutgoingEmailToNordetra");

                    if (passwordObj != null)
                    {
                        rsub.Close();
                        // Example: a stored "true" or "1" is not exactly "True" and so gives
                        // "False".
                        if (passwordObj.ToString() != "True")
                            result = "False";
                        else
                            result = "True";
                    }
                    else
                        result = "False";

                }
                return result;
            }
            else if (settingName == "MoveUploadedEmailsToDifferentFolder")
            {
                // Per-user move-after-filing flag from HKCU. It defaults to on: a missing key,
                // missing value or anything other than exactly "True" or "False" returns "True".
                RegistryKey rk;
                rk = Registry.CurrentUser;
                string registryLocation = @"SOFTWARE\nordetra";

                using (RegistryKey rsub = rk.OpenSubKey(registryLocation, false))
                {
                    object passwordObj = rsub?.GetValue("MoveUploadedEmailsToDifferentFolder");

                    if (passwordObj != null)
                    {
                        rsub.Close();
                        result = passwordObj.ToString();
                        // Exactly "True" or "False" is returned unchanged; every other stored text
                        // falls through to the default of "True".
                        if (result == "True" || result == "False")
                        {
                            if (result == "True")
                                return "True";
                            else
                                return "False";
                        }
                        else
                            return "True";
                    }
                    else
                        return "True";

                }
            }
            else if (settingName == "PushOutgoingEmailToNordetra")
            {
                // Per-user auto-send flag from HKCU. An exact "True" or "False" wins; a missing or
                // unrecognised value defers to the machine default in
                // DefaultPushOutgoingEmailToNordetra.
                RegistryKey rk;
                rk = Registry.CurrentUser;
                string registryLocation = @"SOFTWARE\nordetra";

                using (RegistryKey rsub = rk.OpenSubKey(registryLocation, false))
                {
                    object passwordObj = rsub?.GetValue("PushOutgoingEmailToNordetra");

                    if (passwordObj != null)
                    {
                        rsub.Close();
                        result = passwordObj.ToString();
                        if (result == "True" || result == "False")
                        {
                            if (result == "True")
                                return "True";
                            else
                                return "False";
                        }
                        else
                        {
                            // Example: HKCU holds "yes" and HKLM holds "True", so the result is
                            // "True"; with no HKLM value it is "False".
                            result = GetSettingValue("DefaultPushOutgoingEmailToNordetra");
                        }
                    }
                    else
                    {
                        result = GetSettingValue("DefaultPushOutgoingEmailToNordetra");
                    }
                    return result;
                }
            }
            else
                return null;

        }
        /// <summary>
        /// Writes one of the two per-user flags to HKCU. Other setting names are ignored. The two
        /// ifs are independent, and each normalises its value before writing.
        /// </summary>
        public void UpdateSettingValue(string settingName, string value)
        {
            if (settingName == "PushOutgoingEmailToNordetra")
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser;
                string registryLocation = @"SOFTWARE\nordetra";
                string lstrName = "PushOutgoingEmailToNordetra";

                // Anything other than exactly "False" is stored as "True"; for example "false" or
                // null becomes "True". Ribbon callers always pass bool.ToString() output, which is
                // "True" or "False".
                if (value != "False")
                    value = "True";
                // CreateSubKey opens the key when it exists and creates it otherwise, so the first
                // write from a new user account also works.
                RegistryKey rskey = rk.CreateSubKey(registryLocation);
                rskey?.SetValue(lstrName, value);
            }
            // Same normalisation and storage as above, for the move-after-filing flag.
            if (settingName == "MoveUploadedEmailsToDifferentFolder")
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser;
                string registryLocation = @"SOFTWARE\nordetra";
                string lstrName = "MoveUploadedEmailsToDifferentFolder";

                if (value != "False")
                    value = "True";
                RegistryKey rskey = rk.CreateSubKey(registryLocation);
                rskey?.SetValue(lstrName, value);
            }
        }

        /// <summary>
        /// Ribbon getPressed callback: reports the cached field rather than reading the registry,
        /// so it shows what onAction last stored; the checkbox shows unchecked while the field is
        /// null or not exactly "True".
        /// </summary>
        public bool CheckboxPushOutgoingEmailToNordetra_getPressed(Microsoft.Office.Core.IRibbonControl control)
        {

            string buttonStatus = AutoSendTo;
            if (buttonStatus == "True")
                return true;
            else
                return false;

        }
        /// <summary>
        /// Same as above for the move-after-filing checkbox, reading MoveUploadedEmails.
        /// </summary>
        public bool MoveUploadedEmailsToDifferentFolder_getPressed(Microsoft.Office.Core.IRibbonControl control)
        {

            string buttonStatus = MoveUploadedEmails;
            if (buttonStatus == "True")
                return true;
            else
                return false;

        }
        /// <summary>
        /// Ribbon onAction callback for the auto-send checkbox. The registry is written first; if
        /// that throws, the message box is shown and AutoSendTo keeps its old value, so the cache
        /// never claims a state that was not saved.
        /// </summary>
        public void CheckboxPushOutgoingEmailToNordetra_onAction(Microsoft.Office.Core.IRibbonControl control, bool pressed)
        {
            // bool.ToString() yields "True" or "False" with a capital letter, which matches the
            // strings compared against everywhere else.
            string value = pressed.ToString();
            try
            {
                // Goes through UpdateSettingValue so the choice persists in HKCU.
                UpdateSettingValue("PushOutgoingEmailToNordetra", value);

                if (value == "True")
                    AutoSendTo = "True";
                else
                    AutoSendTo = "False";
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Same pattern for the move-after-filing checkbox: persist first, then update
        /// MoveUploadedEmails only on success.
        /// </summary>
        public void MoveUploadedEmailsToDifferentFolder_onAction(Microsoft.Office.Core.IRibbonControl control, bool pressed)
        {
            // The "True"/"False" text from bool.ToString() is what both UpdateSettingValue and the
            // later comparisons expect.
            string value = pressed.ToString();
            try
            {
                UpdateSettingValue("MoveUploadedEmailsToDifferentFolder", value);

                if (value == "True")
                    MoveUploadedEmails = "True";
                else
                    MoveUploadedEmails = "False";
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Turns a subject or file name into something usable as a file name. Null or empty becomes
        /// "Untitled"; otherwise every character that Path.GetInvalidFileNameChars lists is
        /// removed.
        /// </summary>
        public static string GetCleanFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                fileName = "Untitled";

            // Each invalid character is removed in turn, for example "Re: Q/A?" becomes "Re QA". A
            // name made only of invalid characters becomes empty, so the caller's path ends up as
            // the folder plus just the extension.
            string cleanFileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
            return cleanFileName;
        }
        /// <summary>
        /// ItemAdd handler for mail. When auto-send is on, it tags each added mail with the
        /// category, saves it as .msg into a new numbered folder, starts the external program with
        /// that file, and may move the mail into a subfolder of Sent Items. Any failure ends in a
        /// single error box, and the mail wrapper is released in finally.
        /// </summary>
        public void Items_ItemAdd(Object Item)
        {
            MailItem objOutlookMail = null;
            try
            {
                // Reads the cached field, not the registry, so changes made through the checkbox
                // apply to the very next added item.
                if (AutoSendTo != "True")
                    return;

                object missing = System.Reflection.Missing.Value;
                // Only MailItem objects are handled; other item types are ignored silently. The
                // numbered target folder is obtained (and created) before the mail is touched.
                if (Item is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    // Get defaultFolder
                    string workingFolder = GetSettingValue("MyDataIn");

                    objOutlookMail = (MailItem)Item;
                    // The category must exist in the profile's master category list before it is
                    // assigned, so it is created (blue, no shortcut key) the first time it is
                    // missing.
                    var categories = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).GetNamespace("MAPI").Categories;
                    var category = categories["nordetra"];
                    if (category == null)
                    {
                        category = categories.Add("nordetra",
                                             OlCategoryColor.olCategoryColorBlue,
                                             OlCategoryShortcutKey.olCategoryShortcutKeyNone);
                    }
                    // A mail with no categories gets the tag alone. Contains is a substring test,
                    // so any existing category text that already includes the tag counts as tagged
                    // and is left alone.
                    if (objOutlookMail.Categories == null)
                    {
                        objOutlookMail.Categories = "nordetra";
                        try
                        {
                            // A failed Save is ignored so that the file copy and hand-off below
                            // still happen even if the category change cannot be stored.
                            objOutlookMail.Save();
                        }
                        catch
                        {
                        }
                    }
                    else if (!objOutlookMail.Categories.Contains("nordetra"))
                    {
                        // Puts the tag first and keeps the existing categories, for example "Work"
                        // becomes "nordetra, Work".
                        objOutlookMail.Categories = string.Format("{0}, {1}", "nordetra", objOutlookMail.Categories);
                        try
                        {
                            objOutlookMail.Save();
                        }
                        catch
                        {
                        }
                    }

                    // The subject becomes the file name; a null subject gives "Untitled.msg".
                    string fileName = GetCleanFileName(objOutlookMail.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        // Keeps the full path within 259 characters, cutting from the name and
                        // keeping the text from the last dot on. Example: a 300-character path
                        // ending ".msg" has a 296-character stem that is cut to 255, giving 255 +
                        // 4 = 259.
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }

                    // olMSG writes the complete Outlook message, properties and attachments
                    // included, to the .msg file.
                    objOutlookMail.SaveAs(fileName, OlSaveAsType.olMSG);
                    // The file must exist before the external program starts, which is why this
                    // follows SaveAs.
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");

                    // The move happens only after the file is saved and handed off, so a failed
                    // move never stops the filing. The flag is lower-cased, so it must not be null
                    // here.
                    if (MoveUploadedEmails.ToLower() == "True".ToLower())
                    {
                        // Stores Sent Items in the field as well, which is where
                        // nordetraButton_Click later reads it.
                        MySentItemsFolder = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderSentMail);

                        MAPIFolder DestinationFolder = null;
                        bool paused = false;
                        // Looks for the subfolder by case-insensitive name; there is no break, so
                        // with several matches the last one wins. paused just records that a match
                        // was found.
                        foreach (MAPIFolder sfldr in MySentItemsFolder.Folders)
                        {
                            if (sfldr.Name.ToLower() == "_Sent to nordetra".ToLower())
                            {
                                DestinationFolder = sfldr;
                                paused = true;
                            }
                        }

                        // procceed goes false only if creating the subfolder or its view fails, in
                        // which case the mail stays where it is.
                        bool procceed = true;
                        if (!paused)
                        {
                            try
                            {
                                // On first use the subfolder is created under Sent Items together
                                // with a table view that everyone sees in that folder.
                                DestinationFolder = MySentItemsFolder.Folders.Add("_Sent to nordetra");
                                Views views = DestinationFolder.Views;
                                // olViewSaveOptionThisFolderEveryone stores the view on the folder
                                // itself, so it is shown to anyone who opens that folder.
                                TableView view = (TableView)views.Add("Nordetra View", OlViewType.olTableView, OlViewSaveOption.olViewSaveOptionThisFolderEveryone);
                                ViewFields viewFields = view.ViewFields;
                                // Add the fields 
                                ViewField viewField = view.ViewFields.Insert("To", 1);
                                // Both fields are inserted at position 1, so "Sent" ends up in
                                // front of "To".
                                ViewField viewField1 = view.ViewFields.Insert("Sent", 1);

                                // The view is saved before it is applied so that the column
                                // changes persist and are then shown.
                                view.Save();
                                view.Apply();
                            }
                            catch
                            {
                                procceed = false;
                            }
                        }
                        // When the folder already existed, procceed is still true and
                        // DestinationFolder is the match found above.
                        if (procceed)
                            objOutlookMail.Move(DestinationFolder);
                    }
                }
            }
            catch (Exception e)
            {
                // One box reports any failure, from the registry, COM or Process.Start, with
                // message and stack trace; the add-in does not throw back into Outlook.
                System.Windows.Forms.MessageBox.Show("Error occured while sending sent item to <nordetra>\r\n" + e.Message + e.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally 
            {
                // Releases the mail wrapper fully, whether or not the handler failed.
                if (objOutlookMail != null)
                {
                    Marshal.FinalReleaseComObject(objOutlookMail);
                    objOutlookMail = null;
                }
            }
        }
        /// <summary>
        /// The host raises OnBeginShutdown only when it is itself shutting down, so when the add-in
        /// alone is unloaded the cleanup is run here instead.
        /// </summary>
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            if (disconnectMode!=ext_DisconnectMode.ext_dm_HostShutdown)
                OnBeginShutdown(ref custom);
        }

        /// <summary>
        /// Part of IDTExtensibility2; no work is needed when the add-in list changes.
        /// </summary>
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>
        /// Ribbon dropdown item count; it must match the two indexes that the label and id
        /// callbacks answer for.
        /// </summary>
        public int OnGetItemCount(Microsoft.Office.Core.IRibbonControl control)
        {

            // We need 2 items in the dropdown
            return 2;
        }

        /// <summary>
        /// Ribbon onLoad callback.
        /// </summary>
        public void ribbonLoaded(Microsoft.Office.Core.IRibbonUI ribbon)
        {
            // When the ribbon is loaded, this function is called
            // The Ribbon Object is cached so it can be used (refresh) later

            myRibbon = ribbon;
        }


        /// <summary>
        /// Labels for the first dropdown: index 0 is "Yes" and every other index "No".
        /// </summary>
        public string OnGetItemLabel(Microsoft.Office.Core.IRibbonControl control, int index)
        {

            if (index == 0)
                return "Yes";
            else
                return "No";

        }
        /// <summary>
        /// Labels for the second dropdown; any index other than 0 maps to the second label.
        /// </summary>
        public string OnGetItemLabel2(Microsoft.Office.Core.IRibbonControl control, int index)
        {

            if (index == 0)
                return "Attach Category";
            else
                return "Move Email";
        }

        /// <summary>
        /// Item ids for the first dropdown, paired index by index with OnGetItemLabel.
        /// </summary>
        public string OnGetItemId(Microsoft.Office.Core.IRibbonControl control, int index)
        {

            if (index == 0)
                return "SendOutgoingEmails";
            else
                return "DONOTSendOutgoingEmails";

        }
        /// <summary>
        /// Item ids for the second dropdown; they are the same strings as its labels.
        /// </summary>
        public string OnGetItemId2(Microsoft.Office.Core.IRibbonControl control, int index)
        {

            if (index == 0)
                return "Attach Category";
            else
                return "Move Email";
        }

        /// <summary>
        /// Releases the COM references held in fields so the host can exit; each field is nulled
        /// after release so a second call finds nothing to do.
        /// </summary>
        public void OnBeginShutdown(ref System.Array custom)
        {
            object missing = System.Reflection.Missing.Value;

            if (m_Items != null)
            {
                // The ItemAdd handler is detached before the Items collection is released.
                // Releasing first would leave the handler attached to a released wrapper.
                if ((ItemEvent != null))
                {
                    m_Items.ItemAdd -= ItemEvent;
                }
                // Under Mono an Items collection fetched through COM from the host's own .NET
                // objects comes back as that .NET object, which holds no COM reference.
                if (Marshal.IsComObject(m_Items))
                    Marshal.FinalReleaseComObject(m_Items);
                m_Items = null;
            }
            // The handler is a .NET delegate, not a COM object: there is nothing to release.
            ItemEvent = null;
            // Sent Items is held in a field once Items_ItemAdd or the click handlers have used it,
            // so it is released here.
            if (MySentItemsFolder != null)
            {
                Marshal.FinalReleaseComObject(MySentItemsFolder);
                MySentItemsFolder = null;
            }

            if (MyApplicationObject != null)
            {
                // An Excel host drops one reference with ReleaseComObject; any other host has its
                // wrapper released completely with FinalReleaseComObject.
                if ((MyApplicationObject is Microsoft.Office.Interop.Excel.Application))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(MyApplicationObject);
                else
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(MyApplicationObject);
                MyApplicationObject = null;
            }
        }
        #endregion

        /// <summary>
        /// Reads the system default printer name through the winspool GetDefaultPrinter API into a
        /// 256-character buffer. Returns true with the trimmed name, or false with an empty name.
        /// </summary>
        bool GetDefaultPrn(out string PrinterName)
        {
            // size goes in as the buffer capacity in characters and comes back as the length the
            // API reports.
            StringBuilder dp = new StringBuilder(256);
            int size = dp.Capacity;
            if (GetDefaultPrinter(dp, ref size))
            {
                Console.WriteLine(String.Format("Printer: {0}, name length {1}", dp.ToString().Trim(), size));
                PrinterName = dp.ToString().Trim();
                return true;
            }
            else
            {
                // Readable only because the import sets SetLastError = true; the error is written
                // in hex together with the size the API wanted.
                int error = Marshal.GetLastWin32Error();
                Console.WriteLine(String.Format("Failed. Size: {0}, error: {1:X}", size, error));
                PrinterName = "";
                return false;
            }
        }
        /// <summary>
        /// Makes a printer the system default through WMI's Win32_Printer.SetDefaultPrinter method
        /// and returns that method's ReturnValue, where 0 means success.
        /// </summary>
        static int SetDefaultPrn(string printerDevice)
        {
            int iRetVal = 0;
            // The DeviceId goes inside a quoted WMI object path, so backslashes are doubled and
            // single quotes escaped. Example: a network printer "\\srv\P" becomes "\\\\srv\\P" in
            // the path; null is treated as "".
            string Qry = "win32_printer.DeviceId='" + (printerDevice ?? "").Replace("\\", "\\\\").Replace("'", "\\'") + "'";
            using (ManagementObject LocalPrinter = new ManagementObject(Qry))
            {
                ManagementBaseObject outParam = LocalPrinter.InvokeMethod("SetDefaultPrinter", null, null);
                // ReturnValue arrives boxed as uint, so it is unboxed as uint before the
                // conversion to int.
                iRetVal = (int)(uint)outParam.Properties["ReturnValue"].Value;
            }
            return iRetVal;
        }
        /// <summary>
        /// CharSet.Auto binds the Unicode variant on Windows NT, so the StringBuilder receives
        /// UTF-16 text and size counts characters.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetDefaultPrinter(StringBuilder pszBuffer, ref int size);

        /// <summary>
        /// Another file-name cleaner: it replaces the nine reserved characters with spaces instead
        /// of removing them. Example: "a/b:c" becomes "a b c". Null, or a result made only of
        /// whitespace, becomes "Untitled".
        /// </summary>
        string NormalizeFileName(string fileName)
        {
            string normalizedFileName = fileName;
            if (normalizedFileName == null)
            {
                normalizedFileName = "Untitled";
                return normalizedFileName;
            }
            normalizedFileName = normalizedFileName.Replace('\\', ' ');
            normalizedFileName = normalizedFileName.Replace('/', ' ');
            normalizedFileName = normalizedFileName.Replace(':', ' ');
            normalizedFileName = normalizedFileName.Replace('*', ' ');
            normalizedFileName = normalizedFileName.Replace('?', ' ');
            normalizedFileName = normalizedFileName.Replace('"', ' ');
            normalizedFileName = normalizedFileName.Replace('<', ' ');
            normalizedFileName = normalizedFileName.Replace('>', ' ');
            normalizedFileName = normalizedFileName.Replace('|', ' ');
            // Checked after the replacements, so a name such as "???" turns into spaces and then
            // into "Untitled".
            if (normalizedFileName.Trim() == "")
            {
                normalizedFileName = "Untitled";
            }
            return normalizedFileName;
        }

        /// <summary>
        /// Ribbon onAction wrapper: the ribbon passes an IRibbonControl, while the worker keeps a
        /// CommandBarButton-style signature, so null and a dummy cancel flag are passed.
        /// </summary>
        public void nordetraButton_Click222(Microsoft.Office.Core.IRibbonControl control)
        {
            bool cancel = false;
            nordetraButton_Click(null, ref cancel);
        }
        /// <summary>
        /// Same wrapper for the attachments button.
        /// </summary>
        public void nordetraAttachmentsButton_Click222(Microsoft.Office.Core.IRibbonControl control)
        {
            bool cancel = false;
            nordetraAttachmentsButton_Click(null, ref cancel);
        }

        /// <summary>
        /// Saves one Outlook item as a .msg file in workingFolder and starts the external program
        /// with it. Each supported item interface has its own branch because COM item types share
        /// no common interface with Subject and SaveAs. Every branch releases the item wrapper in
        /// finally, so this method takes ownership of the object it is given.
        /// </summary>
        void ProcessOutlookItem(object _item, string workingFolder)
        {
            string fileName = "";
            // All branches apply the same steps: clean name, ".msg" suffix, shorten to 259
            // characters, SaveAs olMSG, start the program. Errors are rethrown, with their stack
            // kept, to the caller's message box.
            if (_item is Microsoft.Office.Interop.Outlook.MailItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.MailItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    // Every item type is written in the .msg format, whatever kind of item it is.
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    // The path is wrapped in quotes so spaces in subjects or folders reach the
                    // program as one argument.
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.PostItem)
            {
                // Post items are named by Subject, like mail.
                var item = (Microsoft.Office.Interop.Outlook.PostItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.ReportItem)
            {
                // Report items (for example delivery reports) are filed in the same way.
                var item = (Microsoft.Office.Interop.Outlook.ReportItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.ContactItem)
            {
                // Contacts have no subject line to use, so the file is named from FullName; a
                // contact without a name becomes "Untitled.msg".
                var item = (Microsoft.Office.Interop.Outlook.ContactItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.FullName);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.TaskItem)
            {
                // Tasks are named by Subject.
                var item = (Microsoft.Office.Interop.Outlook.TaskItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.AppointmentItem)
            {
                // Appointments are named by Subject.
                var item = (Microsoft.Office.Interop.Outlook.AppointmentItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.NoteItem)
            {
                // Notes are handled like the other Subject-named types.
                var item = (Microsoft.Office.Interop.Outlook.NoteItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.JournalItem)
            {
                // Journal entries are named by Subject.
                var item = (Microsoft.Office.Interop.Outlook.JournalItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.MeetingItem)
            {
                // Meeting requests and responses are named by Subject.
                var item = (Microsoft.Office.Interop.Outlook.MeetingItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.DistListItem)
            {
                // Distribution lists are named by Subject.
                var item = (Microsoft.Office.Interop.Outlook.DistListItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.DocumentItem)
            {
                // Document items, the last type tried; anything else falls to the message below,
                // and then nothing is saved or started.
                var item = (Microsoft.Office.Interop.Outlook.DocumentItem)_item;
                try
                {
                    fileName = GetCleanFileName(item.Subject);
                    fileName = Path.Combine(workingFolder, fileName + ".msg");

                    // Shorten fileLength if needed
                    if (fileName.Length > 259)
                    {
                        int pos = fileName.LastIndexOf(".");
                        if (pos > -1)
                        {
                            string extension = fileName.Substring(pos);
                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                            if (fileOnly.Length > 259 - extension.Length)
                            {
                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }
                    item.SaveAs(fileName, OlSaveAsType.olMSG);
                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else
                MessageBox.Show("nordetra Addin does not support: " + _item.GetType().ToString());
        }
        /// <summary>
        /// Prints one Outlook item with its own PrintOut, which goes to the system default printer;
        /// nordetraPDFButton_Click switches that default to the PDF printer before calling this.
        /// PostItem has no branch here and so reaches the unsupported message.
        /// </summary>
        void ProcessOutlookItemPDF(object _item)
        {
            if (_item is Microsoft.Office.Interop.Outlook.MailItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.MailItem)_item;
                // catch/throw keeps the original exception for the caller, and finally releases
                // the wrapper whether printing worked or not.
                try { item.PrintOut(); }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.ReportItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.ReportItem)_item;
                try { item.PrintOut(); }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.ContactItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.ContactItem)_item;
                try { item.PrintOut(); }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.TaskItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.TaskItem)_item;
                try { item.PrintOut(); }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.AppointmentItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.AppointmentItem)_item;
                try { item.PrintOut(); }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.NoteItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.NoteItem)_item;
                try { item.PrintOut(); }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.JournalItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.JournalItem)_item;
                try { item.PrintOut(); }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.MeetingItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.MeetingItem)_item;
                try { item.PrintOut(); }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.DistListItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.DistListItem)_item;
                try { item.PrintOut(); }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else if (_item is Microsoft.Office.Interop.Outlook.DocumentItem)
            {
                var item = (Microsoft.Office.Interop.Outlook.DocumentItem)_item;
                try { item.PrintOut(); }
                catch { throw; }
                finally { if (item != null) { Marshal.FinalReleaseComObject(item); item = null; } }
            }
            else
                MessageBox.Show("Printing not supported for: " + _item.GetType().ToString());
        }

        /// <summary>
        /// Files the active document of the host. In Outlook it files the selection or the open
        /// item, and may move filed mail into "_Sent to nordetra" folders. Errors from any branch
        /// end in a single message box.
        /// </summary>
        void nordetraButton_Click(Microsoft.Office.Core.CommandBarButton cmdBarbutton, ref bool cancel)
        {
            // The outer try turns failures from every host branch into the single message box at
            // the end.
            try
            {
                object missing = System.Reflection.Missing.Value;
                if (MyApplicationObject is Microsoft.Office.Interop.Outlook.Application)
                {
                    bool paused = false;
                    MAPIFolder DestinationFolder = null;
                    // The Inbox is the parent of the received-side subfolder; filed mail that does
                    // not come from Sent Items goes there.
                    MAPIFolder RootFolder = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox);

                    MAPIFolder DestinationSentFolder = null;
                    bool procceed = true;
                    // Both subfolders are looked up or created only when moving is enabled;
                    // otherwise DestinationFolder and DestinationSentFolder remain null.
                    if (MoveUploadedEmails.ToLower() == "True".ToLower())
                    {
                        // Case-insensitive name match among the Inbox's direct subfolders; the
                        // last match wins.
                        foreach (MAPIFolder sfldr in RootFolder.Folders)
                        {
                            if (sfldr.Name.ToLower() == "_Sent to nordetra".ToLower())
                            {
                                DestinationFolder = sfldr;
                                paused = true;
                            }
                        }
                        // The received-side folder is created without a custom view, and a failure
                        // here is not caught locally, so it ends in the outer message box.
                        if (!paused)
                            DestinationFolder = RootFolder.Folders.Add("_Sent to nordetra");

                        // paused is reset so that it records the Sent Items search alone.
                        paused = false;
                        // Uses the MySentItemsFolder field, which must have been set beforehand,
                        // as Items_ItemAdd does.
                        foreach (MAPIFolder sfldr in MySentItemsFolder.Folders)
                        {
                            if (sfldr.Name.ToLower() == "_Sent to nordetra".ToLower())
                            {
                                DestinationSentFolder = sfldr;
                                paused = true;
                            }
                        }

                        // The sent-side folder gets the same "Sent"-then-"To" table view as in
                        // Items_ItemAdd.
                        if (!paused)
                        {
                            try
                            {
                                DestinationSentFolder = MySentItemsFolder.Folders.Add("_Sent to nordetra");
                                Views views = DestinationSentFolder.Views;
                                TableView view = (TableView)views.Add("Nordetra View", OlViewType.olTableView, OlViewSaveOption.olViewSaveOptionThisFolderEveryone);
                                ViewFields viewFields = view.ViewFields;
                                // Add the fields 
                                ViewField viewField = view.ViewFields.Insert("To", 1);
                                // Inserted at position 1 after "To", so "Sent" becomes the first
                                // of the two columns.
                                ViewField viewField1 = view.ViewFields.Insert("Sent", 1);

                                view.Save();
                                view.Apply();
                            }
                            catch
                            {
                                // A failed folder or view creation turns moving off for the
                                // explorer selection below; the items are still filed.
                                procceed = false;
                            }

                        }
                    }

                    // Detect the current window (Explorer or Inspector)
                    object window = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).ActiveWindow();
                    // ActiveWindow decides the source: a folder explorer files its selection,
                    // while an open item window files that one item.
                    if ((window is Microsoft.Office.Interop.Outlook.Explorer))
                    {
                        // Handle explorer view
                        Explorer explorer = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).ActiveExplorer();
                        // Reading Selection can throw when nothing usable is selected. The user is
                        // told and nothing is filed.
                        // The Selection is read once: a moved mail leaves the explorer's live selection,
                        // while this one keeps every selected item.
                        Selection selection;
                        try { selection = explorer.Selection; }
                        catch (Exception exc) { MessageBox.Show(exc.Message + "\n\nThere is a possibility that you have not selected any items,\nif that is the case, kindly select the items and retry."); return; }

                        // Outlook collections are 1-based, hence ii + 1 for every access.
                        for (int ii = 0; ii < selection.Count; ii++)
                        {
                            // Only mail gets the category; other selected item types are filed
                            // without it.
                            if (selection[ii + 1] is Microsoft.Office.Interop.Outlook.MailItem)
                            {
                                var item = (MailItem)selection[ii + 1];
                                var categories = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).GetNamespace("MAPI").Categories;
                                var category = categories["nordetra"];
                                if (category == null)
                                {
                                    category = categories.Add("nordetra",
                                                         OlCategoryColor.olCategoryColorBlue,
                                                         OlCategoryShortcutKey.olCategoryShortcutKeyNone);
                                }
                                // Same tagging rule as Items_ItemAdd: set when empty, prepend when
                                // the text does not already contain the tag, and ignore Save
                                // failures.
                                if (item.Categories == null)
                                {
                                    item.Categories = "nordetra";
                                    try
                                    {
                                        item.Save();
                                    }
                                    catch
                                    {
                                    }
                                }
                                else if (!item.Categories.Contains("nordetra"))
                                {
                                    item.Categories = string.Format("{0}, {1}", "nordetra", item.Categories);
                                    try
                                    {
                                        item.Save();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            // A new numbered folder is requested for every selected item, so each
                            // file lands in its own folder.
                            string workingFolder = GetSettingValue("MyDataIn");
                            // Every selected item is filed, not only mail; ProcessOutlookItem
                            // shows a message for unsupported types.
                            ProcessOutlookItem(selection[ii + 1], workingFolder);

                            // Moving needs both the setting and a usable sent-side folder.
                            if (MoveUploadedEmails.ToLower() == "True".ToLower() && procceed)
                            {
                                if (selection[ii + 1] is Microsoft.Office.Interop.Outlook.MailItem)
                                {
                                    var item = (MailItem)selection[ii + 1];
                                    // Parent of a mail in a mail folder is a Folder; the EntryID
                                    // comparisons below identify folders independently of their
                                    // wrapper objects.
                                    Folder itemsFolder = item.Parent as Folder;

                                    // Mail already in either subfolder is left where it is, so
                                    // filing it again does not move it.
                                    if (itemsFolder.EntryID == DestinationFolder.EntryID ||
                                        itemsFolder.EntryID == DestinationSentFolder.EntryID)
                                    {
                                        // Do Nothing
                                    }
                                    else
                                    {
                                        // Walks up the folder chain so that mail in any folder
                                        // below Sent Items counts as sent. Example: Sent
                                        // Items\Projects\X reaches Sent Items after two steps and
                                        // goes to the sent-side folder.
                                        Folder checkFolder = itemsFolder;
                                        bool exitWhile = true;
                                        // The walk ends when a parent is no longer a Folder, that
                                        // is above the top of the store, and exitWhile then stays
                                        // true.
                                        while (checkFolder != null)
                                        {
                                            if (checkFolder.EntryID == MySentItemsFolder.EntryID)
                                            {
                                                try
                                                {
                                                    // Move errors in the explorer branch are ignored so
                                                    // one failing item does not stop the rest of the
                                                    // selection.
                                                    item.Move(DestinationSentFolder);
                                                }
                                                catch
                                                {
                                                    //do nothing
                                                }
                                                exitWhile = false;
                                                break;
                                            }
                                            // as Folder returns the parent as a Folder because the
                                            // type test above has just passed.
                                            if (checkFolder.Parent is Microsoft.Office.Interop.Outlook.Folder)
                                            {
                                                checkFolder = checkFolder.Parent as Folder;
                                            }
                                            else
                                            {
                                                checkFolder = null;
                                            }
                                        }
                                        // Mail not found under Sent Items goes to the Inbox-side
                                        // subfolder.
                                        if (exitWhile)
                                        {
                                            try
                                            {
                                                item.Move(DestinationFolder);
                                            }
                                            catch
                                            {
                                                //do nothing
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if ((window is Microsoft.Office.Interop.Outlook.Inspector))
                    {
                        // Handle inspector view
                        Inspector inspector = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).ActiveInspector();

                        // For an open item window only its current item is processed, with the
                        // same tagging as in the explorer branch.
                        if (inspector.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            var item = (MailItem)inspector.CurrentItem;
                            Folder itemsFolder = item.Parent as Folder;
                            var categories = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).GetNamespace("MAPI").Categories;
                            var category = categories["nordetra"];
                            if (category == null)
                            {
                                category = categories.Add("nordetra",
                                                     OlCategoryColor.olCategoryColorBlue,
                                                     OlCategoryShortcutKey.olCategoryShortcutKeyNone);
                            }
                            if (item.Categories == null)
                            {
                                item.Categories = "nordetra";
                                try
                                {
                                    item.Save();
                                }
                                catch
                                {
                                }
                            }
                            else if (!item.Categories.Contains("nordetra"))
                            {
                                item.Categories = string.Format("{0}, {1}", "nordetra", item.Categories);
                                try
                                {
                                    item.Save();
                                }
                                catch
                                {
                                }

                            }
                        }
                        // Every open item type is filed, as in the explorer branch.
                        string workingFolder = GetSettingValue("MyDataIn");
                        ProcessOutlookItem(inspector.CurrentItem, workingFolder);
                        // This branch does not look at procceed.
                        if (MoveUploadedEmails.ToLower() == "True".ToLower())
                        {
                            if (inspector.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem)
                            {
                                var item = (MailItem)inspector.CurrentItem;
                                Folder itemsFolder = item.Parent as Folder;

                                // Same skip rule as the explorer branch: mail already in either
                                // subfolder stays put.
                                if (itemsFolder.EntryID == DestinationFolder.EntryID ||
                                    itemsFolder.EntryID == DestinationSentFolder.EntryID)
                                {
                                    // Do Nothing
                                }
                                else
                                {
                                    Folder checkFolder = itemsFolder;
                                    bool exitWhile = true;
                                    while (checkFolder != null)
                                    {
                                        if (checkFolder.EntryID == MySentItemsFolder.EntryID)
                                        {
                                            // Unlike the explorer branch, Move errors here are not
                                            // caught and reach the outer message box.
                                            item.Move(DestinationSentFolder);
                                            exitWhile = false;
                                            break;
                                        }
                                        if (checkFolder.Parent is Microsoft.Office.Interop.Outlook.Folder)
                                        {
                                            checkFolder = checkFolder.Parent as Folder;
                                        }
                                        else
                                        {
                                            checkFolder = null;
                                        }
                                    }

                                    if (exitWhile)
                                        item.Move(DestinationFolder);
                                }
                            }
                        }
                    }
                }
                else if (MyApplicationObject is Microsoft.Office.Interop.Word.Application)
                {
                    // Word: saves a copy of the active document into a new numbered folder, closes
                    // it and starts the external program with the copy; for documents under
                    // DataOut it first starts the program with the old path and "/r".
                    Microsoft.Office.Interop.Word.Document objDoc = null;
                    bool flagged = false;
                    try
                    {
                        // With no document open this property may throw instead of returning null;
                        // either way the finally below runs.
                        objDoc = ((Microsoft.Office.Interop.Word.Application)MyApplicationObject).ActiveDocument;

                        if (objDoc == null)
                            return;
                        // FullName is read before SaveAs because SaveAs points the document at the
                        // new file, and the "/r" call needs the previous path.
                        string fullName = objDoc.FullName;
                        string value = ((Microsoft.Office.Interop.Word.Application)MyApplicationObject).Version;
                        // Version looks like "16.0"; the part before the first dot is the major
                        // version, here 16. A non-numeric part makes Convert.ToInt32 throw to the
                        // outer handler.
                        string[] arrlst = value.Split('.');
                        int Version = Convert.ToInt32(arrlst[0]);
                        string filename = objDoc.Name;
                        // An empty Path means the document was never saved, so its Name (for
                        // example "Document1") has no extension and one is chosen below.
                        if (objDoc.Path == "" || objDoc.Path == null)
                        {
                            // Just setting a string for the filename 

                            if (Version < 12)
                            {
                                // Before version 12 only the binary formats are used: a template
                                // gets ".dot", everything else ".doc".
                                if (objDoc.Type == Microsoft.Office.Interop.Word.WdDocumentType.wdTypeTemplate)
                                    filename = filename + ".dot";
                                else
                                    filename = filename + ".doc";
                            }
                            else
                            {
                                // From version 12 on the extension follows the DefaultSaveFormat
                                // setting, compared without regard to case; for example "Rtf"
                                // gives ".rtf", and any text not listed, empty included, falls
                                // back to ".docx".
                                if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "Doc".ToLower())
                                    filename = filename + ".doc";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "MacroEnabledDocument".ToLower())
                                    filename = filename + ".docm";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "Template".ToLower())
                                    filename = filename + ".dotx";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "MacroEnabledTemplate".ToLower())
                                    filename = filename + ".dotm";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "Dot".ToLower())
                                    filename = filename + ".dot";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "WebArchive".ToLower())
                                    filename = filename + ".mhtml";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "Html".ToLower())
                                    filename = filename + ".html";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "ReducedHtml".ToLower())
                                    filename = filename + ".html";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "Rtf".ToLower())
                                    filename = filename + ".rtf";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "Text".ToLower())
                                    filename = filename + ".txt";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "FlatXML".ToLower())
                                    filename = filename + ".xml";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "XML".ToLower())
                                    filename = filename + ".xml";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "ODT".ToLower())
                                    filename = filename + ".odt";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "wks632".ToLower())
                                    filename = filename + ".wps";
                                else if (((Microsoft.Office.Interop.Word.Application)MyApplicationObject).DefaultSaveFormat.ToLower() == "Works2001".ToLower())
                                    filename = filename + ".wps";
                                else
                                    filename = filename + ".docx";
                            }
                        }
                        else
                        {
                            // Saved documents keep their own name and extension. This test only
                            // decides whether the "/r" call is made; any exception, such as a
                            // folder without a grandparent, is ignored and leaves flagged false.
                            try
                            {
                                // Path is the document's folder, and FileInfo treats its last
                                // segment as a file. Example: Path "D:\W\DataOut\7\x" gives
                                // Directory "D:\W\DataOut\7" and Parent "D:\W\DataOut", which
                                // equals DataOut (case-insensitively), so flagged is set.
                                System.IO.FileInfo fi = new System.IO.FileInfo(objDoc.Path);
                                if (string.Compare(fi.Directory.Parent.FullName, GetSettingValue("DataOut"), StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    flagged = true;
                                }
                            }
                            catch
                            {

                            }
                        }
                        // The extension chosen above survives cleaning, because dots are valid
                        // file-name characters.
                        string fileName = GetCleanFileName(filename);
                        string workingFolder = GetSettingValue("MyDataIn");
                        fileName = Path.Combine(workingFolder, fileName);

                        // Shorten fileLength if needed
                        if (fileName.Length > 259)
                        {
                            int pos = fileName.LastIndexOf(".");
                            if (pos > -1)
                            {
                                string extension = fileName.Substring(pos);
                                string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                                if (fileOnly.Length > 259 - extension.Length)
                                {
                                    fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                                }
                            }
                        }
                        // Word's SaveAs takes every argument by ref as object, so the path is
                        // boxed once and Missing fills the optional parameters, keeping Word's
                        // defaults.
                        Object fN = fileName;

                        // TRY to save the file
                        objDoc.SaveAs(ref fN, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                                                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

                        // Runs after SaveAs, so the program is told about the old path only once
                        // the copy exists.
                        if (flagged)
                        {
                            Process.Start(myOrganisetFileNamePath, "/r \"" + fullName + "\"");
                        }

                        // The document is closed before the program is started, so Word no longer
                        // holds the saved file open when the program receives it.
                        objDoc.Close(ref missing, ref missing, ref missing);
                        Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                    }
                    catch { throw; }
                    finally { if (objDoc != null) { Marshal.FinalReleaseComObject(objDoc); } objDoc = null; }
                }
                else if (MyApplicationObject is Microsoft.Office.Interop.Excel.Application)
                {
                    // Excel: same flow as Word, except that for never-saved workbooks the save
                    // format is passed explicitly.
                    Microsoft.Office.Interop.Excel.Workbook workBook = null;
                    bool flagged = false;
                    try
                    {
                        workBook = ((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).ActiveWorkbook;

                        if (workBook == null)
                            return;
                        string fullName = workBook.FullName;
                        string value = ((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).Version;
                        string[] arrlst = value.Split('.');
                        int Version = Convert.ToInt32(arrlst[0]);
                        string filename = workBook.Name;

                        // 0 means no explicit format, so the SaveAs below then passes Missing and
                        // leaves the format to Excel.
                        int xlformat = 0;
                        // Only never-saved workbooks (empty Path) get a format and an extension;
                        // saved ones keep their name and xlformat stays 0.
                        if (workBook.Path == "" || workBook.Path == null)
                        {
                            // Just setting a string for the filename 

                            if (Version < 12)
                            {
                                // Before version 12 the format is xlExcel8 with ".xls"; the SaveAs
                                // below still passes no format there, because it also requires
                                // Version >= 12.
                                xlformat = (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel8;
                                filename = filename + ".xls";
                            }
                            else
                            {
                                // The numeric DefaultSaveFormat is used as the SaveAs format, and
                                // the chain below only picks the matching extension; for example
                                // xlOpenXMLWorkbook gives ".xlsx", and a format not listed gives
                                // ".xlam".
                                xlformat = Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat);
                                if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook)
                                    filename = filename + ".xlsx";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbookMacroEnabled)
                                    filename = filename + ".xlsm";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel12)
                                    filename = filename + ".xlsb";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel8)
                                    filename = filename + ".xls";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlWebArchive)
                                    filename = filename + ".mhtml";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlHtml)
                                    filename = filename + ".html";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlTemplate8)
                                    filename = filename + ".xltx";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlCurrentPlatformText ||
                                    Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlTextMac ||
                                    Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlTextMSDOS ||
                                    Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlUnicodeText)
                                    filename = filename + ".txt";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel7)
                                    filename = filename + ".xls";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlCSV ||
                                    Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlCSVMac ||
                                    Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlCSVMSDOS)
                                    filename = filename + ".csv";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlTextPrinter)
                                    filename = filename + ".prn";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlDIF)
                                    filename = filename + ".dif";
                                else if (Convert.ToInt32(((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).DefaultSaveFormat) == (int)Microsoft.Office.Interop.Excel.XlFileFormat.xlSYLK)
                                    filename = filename + ".slk";
                                else
                                    filename = filename + ".xlam";
                            }
                        }
                        else
                        {
                            try
                            {
                                // Same DataOut test as in the Word branch: FileInfo's
                                // Directory.Parent of Path is compared case-insensitively, and
                                // errors leave flagged false.
                                System.IO.FileInfo fi = new System.IO.FileInfo(workBook.Path);
                                if (string.Compare(fi.Directory.Parent.FullName, GetSettingValue("DataOut"), StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    flagged = true;
                                }
                            }
                            catch
                            {

                            }
                        }
                        string fileName = GetCleanFileName(filename);
                        string workingFolder = GetSettingValue("MyDataIn");
                        fileName = Path.Combine(workingFolder, fileName);

                        // Shorten fileLength if needed
                        if (fileName.Length > 259)
                        {
                            int pos = fileName.LastIndexOf(".");
                            if (pos > -1)
                            {
                                string extension = fileName.Substring(pos);
                                string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                                if (fileOnly.Length > 259 - extension.Length)
                                {
                                    fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                                }
                            }
                        }
                        // The path is boxed once and passed to whichever SaveAs call runs below.
                        Object fN = fileName;

                        // TRY to save the file
                        if (xlformat != 0 && Version >= 12)
                        {
                            object FileFormat = xlformat;

                            // xlExclusive is passed as the access mode.
                            workBook.SaveAs(fN, FileFormat, missing, missing, missing, missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive,
                               missing, missing, missing, missing, missing);
                        }
                        else
                        {
                            // Without an explicit format Excel picks the format itself; this
                            // covers saved workbooks and hosts older than version 12.
                            workBook.SaveAs(fN, missing, missing, missing, missing, missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive,
                                missing, missing, missing, missing, missing);
                        }

                        if (flagged)
                        {
                            Process.Start(myOrganisetFileNamePath, "/r \"" + fullName + "\"");
                        }
                        // Closing after SaveAs releases the new file before the external program
                        // is started with it; the original workbook file is left as it was.
                        workBook.Close(missing, missing, missing);
                        Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                    }
                    catch { throw; }
                    finally { if (workBook != null) { Marshal.FinalReleaseComObject(workBook); } workBook = null; }
                }
                else if (MyApplicationObject is Microsoft.Office.Interop.PowerPoint.Application)
                {
                    // PowerPoint: saves the active presentation under its own name into a new
                    // numbered folder, closes it and hands the copy over; there is no "/r" step
                    // and no extension logic.
                    Microsoft.Office.Interop.PowerPoint.Presentation pptPresentation = null;
                    try
                    {
                        pptPresentation = ((Microsoft.Office.Interop.PowerPoint.Application)MyApplicationObject).ActivePresentation;
                        if (pptPresentation == null)
                            return;

                        string value = ((Microsoft.Office.Interop.PowerPoint.Application)MyApplicationObject).Version;
                        string[] arrlst = value.Split('.');
                        int Version = Convert.ToInt32(arrlst[0]);
                        // Name already includes the extension for a saved presentation; for a
                        // never-saved one the format comes from ppSaveAsDefault.
                        string filename = pptPresentation.Name;

                        string fileName = GetCleanFileName(filename);
                        string workingFolder = GetSettingValue("MyDataIn");
                        fileName = Path.Combine(workingFolder, fileName);

                        // Shorten fileLength if needed
                        if (fileName.Length > 259)
                        {
                            int pos = fileName.LastIndexOf(".");
                            if (pos > -1)
                            {
                                string extension = fileName.Substring(pos);
                                string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                                if (fileOnly.Length > 259 - extension.Length)
                                {
                                    fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                                }
                            }
                        }
                        // TRY to save the file

                        pptPresentation.SaveAs(fileName, Microsoft.Office.Interop.PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoTriStateMixed);
                        // The presentation is closed before the program is started, as in the Word
                        // and Excel branches.
                        pptPresentation.Close();
                        Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                    }
                    catch { throw; }
                    finally
                    {
                        if (pptPresentation != null)
                        {
                            Marshal.FinalReleaseComObject(pptPresentation);
                            pptPresentation = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error occured while sending to <nordetra>\r\n" + e.Message + e.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Ribbon wrapper for the PDF button, passing null and a dummy cancel flag to the worker.
        /// </summary>
        public void nordetraPDFButton_Click222(Microsoft.Office.Core.IRibbonControl control)
        {
            bool cancel = false;
            nordetraPDFButton_Click(null, ref cancel);
        }
        /// <summary>
        /// Prints the active document or the selected Outlook items to the named PDF printer. Word,
        /// Excel and PowerPoint choose the printer for that one print job; Outlook has no such
        /// option, so the system default printer is switched for the duration.
        /// </summary>
        void nordetraPDFButton_Click(Microsoft.Office.Core.CommandBarButton cmdBarbutton, ref bool cancel)
        {
            try
            {
                object missing = System.Reflection.Missing.Value;
                // Each host branch releases its document wrapper in finally; errors reach the
                // single message box at the end.
                if (MyApplicationObject is Microsoft.Office.Interop.Word.Application)
                {
                    Microsoft.Office.Interop.Word.Document _objDocument = null;
                    try
                    {
                        _objDocument = ((Microsoft.Office.Interop.Word.Application)MyApplicationObject).ActiveDocument;

                        // After this check the printer is chosen through WordBasic FilePrintSetup
                        // by late binding, with named arguments Printer and DoNotSetAsSysDefault
                        // so that the Windows default printer is left unchanged; PrintOut then
                        // prints with all defaults.
                        if (_objDocument == null)
                            return;

                        //Copy this data to array
                        object[] paramArray = new object[] { "VELTEVIK Pdf Printer", 1 };

                        //Call Function
                        ((Microsoft.Office.Interop.Word.Application)MyApplicationObject).WordBasic.GetType().InvokeMember("FilePrintSetup",
                            BindingFlags.InvokeMethod, null,
                            ((Microsoft.Office.Interop.Word.Application)MyApplicationObject).WordBasic,
                            paramArray, null, null, new String[] { "Printer", "DoNotSetAsSysDefault" });
                        _objDocument.PrintOut(ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                                ref missing, ref missing, ref missing);
                    }
                    catch { throw; }
                    finally
                    {
                        if (_objDocument != null)
                        {
                            Marshal.FinalReleaseComObject(_objDocument);
                            _objDocument = null;
                        }
                    }
                }
                else if (MyApplicationObject is Microsoft.Office.Interop.Excel.Application)
                {
                    Microsoft.Office.Interop.Excel.Workbook _objDocument = null;
                    try
                    {
                        // A null workbook means nothing is open, and the method returns without
                        // printing.
                        _objDocument = ((Microsoft.Office.Interop.Excel.Application)MyApplicationObject).ActiveWorkbook;

                        if (_objDocument == null)
                            return;
                        // The fifth PrintOut argument is ActivePrinter, so Excel sends this job to
                        // the named printer.
                        _objDocument.PrintOut(missing, missing, missing, missing, "VELTEVIK Pdf Printer", missing, missing, missing);
                    }
                    catch { throw; }
                    finally
                    {
                        if (_objDocument != null)
                        {
                            Marshal.FinalReleaseComObject(_objDocument);
                            _objDocument = null;
                        }
                    }
                }
                else if (MyApplicationObject is Microsoft.Office.Interop.PowerPoint.Application)
                {
                    Microsoft.Office.Interop.PowerPoint.Presentation _objDocument = null;
                    try
                    {
                        _objDocument = ((Microsoft.Office.Interop.PowerPoint.Application)MyApplicationObject).ActivePresentation;

                        if (_objDocument == null)
                            return;
                        // Sets the printer on this presentation's PrintOptions before printing.
                        _objDocument.PrintOptions.ActivePrinter = "VELTEVIK Pdf Printer";
                        _objDocument.PrintOut(-1, -1, "", 0, (Microsoft.Office.Core.MsoTriState)(-99));
                    }
                    catch { throw; }
                    finally
                    {
                        if (_objDocument != null)
                        {
                            Marshal.FinalReleaseComObject(_objDocument);
                            _objDocument = null;
                        }
                    }
                }
                else if (MyApplicationObject is Microsoft.Office.Interop.Outlook.Application)
                {
                    // Outlook items print only to the system default printer, so the current
                    // default is saved first to be restored at the end.
                    string GetDefaultPrinterName = "";
                    bool Success = GetDefaultPrn(out GetDefaultPrinterName);

                    // The WMI return code is not checked; instead the default is read back on the
                    // next line.
                    int errorCode = SetDefaultPrn("VELTEVIK Pdf Printer");

                    string PrinterName;
                    // A failed read-back stops before any item is printed.
                    bool SuccessResult = GetDefaultPrn(out PrinterName);

                    if (!SuccessResult) return;
                    object window = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).ActiveWindow();
                    if ((window is Microsoft.Office.Interop.Outlook.Explorer))
                    {
                        // Handle explorer view
                        Explorer explorer = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).ActiveExplorer();
                        // Selection is read again on every pass and indexed from 1.
                        for (int ii = 0; ii < explorer.Selection.Count; ii++)
                        {
                            ProcessOutlookItemPDF(explorer.Selection[ii + 1]);
                        }
                    }
                    else
                    {
                        // Handle inspector view
                        Microsoft.Office.Interop.Outlook.Inspector inspector = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).ActiveInspector();
                        // Any window other than an explorer is treated as an item window, and its
                        // current item is printed.
                        ProcessOutlookItemPDF(inspector.CurrentItem);
                    }
                    // Restores the saved default; when the first read failed, the empty name is
                    // passed on to SetDefaultPrn as is.
                    SetDefaultPrn((GetDefaultPrinterName == null ? "" : GetDefaultPrinterName));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error occured while sending to <VELTEVIK Pdf Printer>\r\n" + e.Message + e.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Saves mail attachments, each into its own numbered folder, and starts the external
        /// program with each file. When the version supports it and attachments are selected in the
        /// reading pane or item window, only those are saved; otherwise all attachments of the
        /// selected or open mail are.
        /// </summary>
        void nordetraAttachmentsButton_Click(Microsoft.Office.Core.CommandBarButton cmdBarbutton, ref bool cancel)
        {
            MailItem objOutlookMail = null;
            Attachment att = null;
            try
            {
                object missing = System.Reflection.Missing.Value;
                int n = 0;
                // As in the other Outlook handlers, the window type selects explorer or
                // item-window handling.
                object window = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).ActiveWindow();
                if ((window is Microsoft.Office.Interop.Outlook.Explorer))
                {
                    // Handle explorer view
                    Explorer explorer = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).ActiveExplorer();
                    string value = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).Version;
                    string[] arrlst = value.Split('.');
                    bool paneVisible = explorer.IsPaneVisible(OlPane.olPreview);

                    // & binds tighter than &&, so this reads (version >= 14 and pane visible) &&
                    // selection not empty. AttachmentSelection exists from Outlook version 14 on
                    // and is read only when both earlier tests pass.
                    if (Convert.ToInt32(arrlst[0]) >= 14 & paneVisible && explorer.AttachmentSelection.Count != 0)
                    {
                        // Attachment collections are 1-based, hence i + 1.
                        for (int i = 0; i < explorer.AttachmentSelection.Count; i++)
                        {
                            att = explorer.AttachmentSelection[i + 1];
                            try
                            {
                                // A new numbered folder for each attachment, so two attachments
                                // with the same file name never overwrite each other.
                                string workingFolder = GetSettingValue("MyDataIn");
                                string fileName = GetCleanFileName(att.FileName);
                                fileName = Path.Combine(workingFolder, fileName);

                                // Shorten fileLength if needed
                                if (fileName.Length > 259)
                                {
                                    int pos = fileName.LastIndexOf(".");
                                    if (pos > -1)
                                    {
                                        string extension = fileName.Substring(pos);
                                        string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                                        if (fileOnly.Length > 259 - extension.Length)
                                        {
                                            fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                                        }
                                    }
                                }
                                // SaveAsFile writes the attachment's content to the given path.
                                att.SaveAsFile(fileName);
                                Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                            }
                            catch { throw; }
                            finally
                            {
                                // Each attachment wrapper is released as soon as it is saved,
                                // before the next one is taken.
                                Marshal.FinalReleaseComObject(att);
                                att = null;
                            }
                            n++;
                        }
                    }
                    else
                    {
                        // Reading Selection can throw when nothing usable is selected; the read is
                        // only a probe, and on failure the user is told and the method returns.
                        try { Selection _objSel = explorer.Selection; }
                        catch (Exception exc) { MessageBox.Show(exc.Message + "\n\nThere is a possibility that you have not selected any items,\nif that is the case, kindly select the items and retry."); return; }
                        // Only mail items among the selection are searched for attachments; other
                        // types are skipped.
                        for (int ii = 0; ii < explorer.Selection.Count; ii++)
                        {
                            if (explorer.Selection[ii + 1] is Microsoft.Office.Interop.Outlook.MailItem)
                            {
                                objOutlookMail = (Microsoft.Office.Interop.Outlook.MailItem)explorer.Selection[ii + 1];

                                // Every attachment of the mail is saved, embedded items included,
                                // each into its own numbered folder.
                                for (int i = 0; i < objOutlookMail.Attachments.Count; i++)
                                {
                                    att = objOutlookMail.Attachments[i + 1];
                                    try
                                    {
                                        string workingFolder = GetSettingValue("MyDataIn");

                                        string fileName = GetCleanFileName(att.FileName);
                                        fileName = Path.Combine(workingFolder, fileName);

                                        // Shorten fileLength if needed
                                        if (fileName.Length > 259)
                                        {
                                            int pos = fileName.LastIndexOf(".");
                                            if (pos > -1)
                                            {
                                                string extension = fileName.Substring(pos);
                                                string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                                                if (fileOnly.Length > 259 - extension.Length)
                                                {
                                                    fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                                                }
                                            }
                                        }
                                        att.SaveAsFile(fileName);
                                        Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                                    }
                                    catch { throw; }
                                    finally
                                    {
                                        Marshal.FinalReleaseComObject(att);
                                        att = null;
                                    }
                                    n++;
                                }

                            }
                        }
                    }
                }
                else
                {
                    // Handle inspector view
                    Microsoft.Office.Interop.Outlook.Inspector inspector = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).ActiveInspector();
                    // In an item window only mail is handled; any other open item type does
                    // nothing.
                    if (inspector.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                        objOutlookMail = (Microsoft.Office.Interop.Outlook.MailItem)inspector.CurrentItem;
                        string value = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).Version;
                        string[] arrlst = value.Split('.');

                        // The item window has its own AttachmentSelection with the same version
                        // rule; when nothing is selected, all attachments are saved.
                        if (Convert.ToInt32(arrlst[0]) >= 14 && inspector.AttachmentSelection.Count != 0)
                        {
                            for (int i = 0; i < inspector.AttachmentSelection.Count; i++)
                            {
                                att = inspector.AttachmentSelection[i + 1];
                                try
                                {
                                    string workingFolder = GetSettingValue("MyDataIn");

                                    string fileName = GetCleanFileName(att.FileName);
                                    fileName = Path.Combine(workingFolder, fileName);

                                    // Shorten fileLength if needed
                                    if (fileName.Length > 259)
                                    {
                                        int pos = fileName.LastIndexOf(".");
                                        if (pos > -1)
                                        {
                                            string extension = fileName.Substring(pos);
                                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                                            if (fileOnly.Length > 259 - extension.Length)
                                            {
                                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                                            }
                                        }
                                    }
                                    att.SaveAsFile(fileName);
                                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                                }
                                catch { throw; }
                                finally
                                {
                                    Marshal.FinalReleaseComObject(att);
                                    att = null;
                                }
                                n++;
                            }
                        }
                        else
                        {
                            // Same per-attachment steps as above: new folder, cleaned name,
                            // 259-character limit, SaveAsFile, start the program.
                            for (int i = 0; i < objOutlookMail.Attachments.Count; i++)
                            {
                                att = objOutlookMail.Attachments[i + 1];
                                try
                                {
                                    string workingFolder = GetSettingValue("MyDataIn");

                                    string fileName = GetCleanFileName(att.FileName);
                                    fileName = Path.Combine(workingFolder, fileName);

                                    // Shorten fileLength if needed
                                    if (fileName.Length > 259)
                                    {
                                        int pos = fileName.LastIndexOf(".");
                                        if (pos > -1)
                                        {
                                            string extension = fileName.Substring(pos);
                                            string fileOnly = fileName.Substring(0, fileName.Length - extension.Length);
                                            if (fileOnly.Length > 259 - extension.Length)
                                            {
                                                fileName = fileOnly.Substring(0, 259 - extension.Length) + extension;
                                            }
                                        }
                                    }
                                    att.SaveAsFile(fileName);
                                    Process.Start(myOrganisetFileNamePath, "/a \"" + fileName + "\" /SDWd /FMWd");
                                }
                                catch { throw; }
                                finally
                                {
                                    Marshal.FinalReleaseComObject(att);
                                    att = null;
                                }
                                n++;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error occured while sending attachments to <nordetra>\r\n" + e.Message + e.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Releases the last mail wrapper stored in objOutlookMail, whether the method
                // succeeded or failed.
                if (objOutlookMail != null)
                {
                    Marshal.FinalReleaseComObject(objOutlookMail);
                    objOutlookMail = null;
                }
            }
        }
        /// <summary>
        /// Writes a string value under HKEY\software\lstrLocation of the given hive, creating the
        /// key path when needed. Errors are shown in a message box and not rethrown, and the key is
        /// closed in every case.
        /// </summary>
        public void SetRegistryValue(RegistryKey rk, string lstrLocation, string lstrName, string lstrValue)
        {
            RegistryKey rskey = null;

            try
            {
                // The "software\" prefix is added here, so callers pass only the part below it.
                rskey = rk.CreateSubKey("software\\" + lstrLocation);

                if (rskey != null)
                {
                    rskey.SetValue(lstrName, lstrValue);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                if (rskey != null) rskey.Close();
            }
        }
        /// <summary>
        /// Reads a string value, choosing the path by process bitness. A 32-bit process uses
        /// software\lstrLocation; a 64-bit one uses the same path for HKCU and the WOW6432Node path
        /// for any other hive. Missing key or value returns null; errors are shown and rethrown.
        /// </summary>
        public string GetRegistryValue_new(RegistryKey rk, string lstrLocation, string lstrName)
        {
            RegistryKey rskey = null;
            string retval = null;
            string regularExp = "";
            //Check if we are running 32bit or 64 bit
            if (IntPtr.Size == 4)
            {
                // In a 32-bit process the registry redirects HKLM reads to the 32-bit view by
                // itself, so the plain path is enough.
                try
                {
                    regularExp = "software\\" + lstrLocation;
                    rskey = rk.OpenSubKey(regularExp, false);
                    if (rskey != null)
                    {
                        try
                        {
                            object passwordObj = rskey.GetValue(lstrName);
                            if (passwordObj != null)
                            {
                                retval = passwordObj.ToString();
                            }
                        }
                        catch (Exception exp) { MessageBox.Show("Error reading registry " + rk.Name + "\\" + regularExp + "\r\n" + exp.Message + exp.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error); throw; }
                    }
                    return retval;
                }
                catch (Exception exp) { MessageBox.Show("Error reading registry " + rk.Name + "\\" + regularExp + "\r\n" + exp.Message + exp.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error); throw; }
                finally
                {
                    if (rskey != null) rskey.Close();
                }
            }
            else
            {
                try
                {
                    // The hive is compared by reference, so this matches only when the caller
                    // passes Registry.CurrentUser itself; any other hive object gets the
                    // WOW6432Node path.
                    if (rk == Microsoft.Win32.Registry.CurrentUser)
                        regularExp = "software\\" + lstrLocation;
                    else
                        regularExp = "software\\WOW6432Node\\" + lstrLocation;

                    rskey = rk.OpenSubKey(regularExp, false);
                    if (rskey != null)
                    {
                        try
                        {
                            object passwordObj = rskey.GetValue(lstrName);
                            if (passwordObj != null)
                            {
                                retval = passwordObj.ToString();
                            }
                        }
                        catch (Exception exp) { MessageBox.Show("Error reading registry " + rk.Name + "\\" + regularExp + "\r\n" + exp.Message + exp.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error); throw; }
                    }
                    return retval;
                }
                catch (Exception exp) { MessageBox.Show("Error reading registry " + rk.Name + "\\" + regularExp + "\r\n" + exp.Message + exp.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error); throw; }
                finally
                {
                    if (rskey != null) rskey.Close();
                }
            }
        }
        /// <summary>
        /// Writing counterpart of GetRegistryValue_new with the same path rule; CreateSubKey
        /// creates missing keys. Errors are shown and rethrown, and the key is closed in finally.
        /// </summary>
        public void SetRegistryValue_new(RegistryKey rk, string lstrLocation, string lstrName, string value)
        {
            RegistryKey rskey = null;
            string regularExp = "";

            //Check if we are running 32bit or 64 bit
            if (IntPtr.Size == 4)
            {
                try
                {
                    regularExp = "software\\" + lstrLocation;
                    rskey = rk.CreateSubKey(regularExp);
                    if (rskey != null)
                    {
                        try
                        {
                            rskey.SetValue(lstrName, value);
                        }
                        catch (Exception exp) { MessageBox.Show("Error reading registry " + rk.Name + "\\" + regularExp + "\r\n" + exp.Message + exp.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error); throw; }
                    }
                }
                catch (Exception exp) { MessageBox.Show("Error reading registry " + rk.Name + "\\" + regularExp + "\r\n" + exp.Message + exp.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error); throw; }
                finally 
                {
                    if (rskey != null) rskey.Close();
                }
            }
            else
            {
                try
                {
                    // Same hive test as in GetRegistryValue_new: HKCU uses the plain path, any
                    // other hive the WOW6432Node one.
                    if (rk == Microsoft.Win32.Registry.CurrentUser)
                        regularExp = "software\\" + lstrLocation;
                    else
                        regularExp = "software\\WOW6432Node\\" + lstrLocation;

                    rskey = rk.CreateSubKey(regularExp);
                    if (rskey != null)
                    {
                        try
                        {
                            rskey.SetValue(lstrName, value);
                        }
                        catch (Exception exp) { MessageBox.Show("Error reading registry " + rk.Name + "\\" + regularExp + "\r\n" + exp.Message + exp.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error); throw; }
                    }
                }
                catch (Exception exp) { MessageBox.Show("Error reading registry " + rk.Name + "\\" + regularExp + "\r\n" + exp.Message + exp.StackTrace.ToString(), "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error); throw; }
                finally
                {
                    if (rskey != null) rskey.Close();
                }
            }
        }
        /// <summary>
        /// Reads software\lstrLocation\lstrName from the given hive with no bitness handling; a
        /// missing key or value gives null. There is no catch, so exceptions go to the caller, and
        /// finally still closes the key.
        /// </summary>
        public string GetRegistryValue(RegistryKey rk, string lstrLocation, string lstrName)
        {
            RegistryKey rskey = null;
            string retval = null;

            try
            {
                rskey = rk.OpenSubKey("software\\" + lstrLocation, false);
                if (rskey != null)
                {

                    object passwordObj = rskey.GetValue(lstrName);
                    if (passwordObj != null)
                    {
                        retval = passwordObj.ToString();
                    }
                }
                return retval;
            }
            finally 
            {
                if (rskey != null) rskey.Close();
            }
        }
        /// <summary>
        /// Reads a value from the 32-bit registry view whatever the hive. A 32-bit process uses the
        /// plain path, and a 64-bit one always adds WOW6432Node, HKCU included. A missing key or
        /// value gives null, and exceptions propagate after the key is closed.
        /// </summary>
        public string GetRegistryValueSysWow(RegistryKey rk, string lstrLocation, string lstrName)
        {
            RegistryKey rskey = null;
            string retval = null;
            try
            {

                if (IntPtr.Size == 4)
                {
                    rskey = rk.OpenSubKey("software\\" + lstrLocation, false);

                    if (rskey != null)
                    {
                        object passwordObj = rskey.GetValue(lstrName);
                        if (passwordObj != null)
                        {
                            retval = passwordObj.ToString();
                        }
                    }
                }
                else
                {
                    // Unlike GetRegistryValue_new, the WOW6432Node path is used for every hive
                    // here.
                    rskey = rk.OpenSubKey("software\\WOW6432Node\\" + lstrLocation, false);

                    if (rskey != null)
                    {
                        object passwordObj = rskey.GetValue(lstrName);
                        if (passwordObj != null)
                        {
                            retval = passwordObj.ToString();
                        }
                    }
                }
                return retval;
            }
            finally 
            {
                if (rskey != null) rskey.Close();
            }
        }
        /// <summary>
        /// shell32 import that fills lpszPath with the path of the special folder identified by
        /// nFolder (for example CSIDL_PERSONAL) and creates it when fCreate is true; the
        /// StringBuilder must be allocated large enough before the call.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern bool

            SHGetSpecialFolderPath(
                IntPtr hwndOwner,
                [Out] StringBuilder lpszPath,
                int nFolder,
                bool fCreate);
    }
}
