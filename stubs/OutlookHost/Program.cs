// An example that plays Outlook's part for the add-in. Like Outlook it finds the add-ins registered under
// HKLM Software\[Wow6432Node\]Microsoft\Office\Outlook\AddIns (LoadBehavior 3), creates each by its ProgId from what
// regasm recorded in HKEY_CLASSES_ROOT, connects it, shows its ribbon, and then with the first Inbox mail (or, with
// --select-all, every Inbox mail) and the first mail's first attachment selected presses the ribbon's buttons, adds
// the sent mails to Sent Items and shuts down. It prints what happens and where every mail ends up.
//   mono OutlookHost.exe [--click <checkBox id>]... [--select-all] [--sent <mail file>]... <inbox mail file>...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Win32;

namespace OutlookHost
{
    class RibbonControl : IRibbonControl
    {
        public string Id { get; set; }
    }

    class Ribbon : IRibbonUI { }

    static class Program
    {
        static int Main(string[] args)
        {
            var clicks = new List<string>();
            var sent = new List<OutlookMail>();
            var outlook = new OutlookApplication();
            bool selectAll = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--click") clicks.Add(args[++i]);
                else if (args[i] == "--select-all") selectAll = true;
                else if (args[i] == "--sent") sent.Add(OutlookMail.Read(args[++i]));
                else outlook.Session.Inbox.Add(OutlookMail.Read(args[i]));
            }
            var first = outlook.Session.Inbox.Contents.List.FirstOrDefault();
            if (first != null)
            {
                outlook.Explorer.Selected.AddRange(outlook.Session.Inbox.Contents.List.Take(selectAll ? int.MaxValue : 1));
                outlook.Explorer.SelectedAttachments.AddRange(first.AttachmentList.Take(1));
            }

            var addIns = LoadAddIns();
            if (addIns.Count == 0)
            {
                Console.WriteLine("no add-in registered for Outlook");
                return 1;
            }
            Array custom = new object[0];
            object application = Com.Wrap<Microsoft.Office.Interop.Outlook.Application>(outlook);
            foreach (var addIn in addIns)
                addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
            foreach (var addIn in addIns)
                addIn.OnStartupComplete(ref custom);

            foreach (var addIn in addIns.OfType<IRibbonExtensibility>())
            {
                // The ribbon is asked for only the explorer's ribbon ID, while Outlook also asks
                // for the ribbons of its other windows, such as mail inspectors.
                var xml = addIn.GetCustomUI("Microsoft.Outlook.Explorer");
                if (xml == null) continue;
                var controls = XDocument.Parse(xml).Descendants().ToList();
                Call(addIn, (string)XDocument.Parse(xml).Root.Attribute("onLoad"), new Ribbon());
                foreach (var box in controls.Where(c => c.Name.LocalName == "checkBox"))
                {
                    var control = new RibbonControl { Id = (string)box.Attribute("id") };
                    bool pressed = (bool)Call(addIn, (string)box.Attribute("getPressed"), control);
                    Console.WriteLine("checkBox " + control.Id + " pressed: " + pressed);
                    if (clicks.Contains(control.Id))
                    {
                        Call(addIn, (string)box.Attribute("onAction"), control, !pressed);
                        Console.WriteLine("checkBox " + control.Id + " clicked, pressed: " + Call(addIn, (string)box.Attribute("getPressed"), control));
                    }
                }
                foreach (var button in controls.Where(c => c.Name.LocalName == "button"))
                {
                    Console.WriteLine("button " + (string)button.Attribute("id") + " pressed");
                    Call(addIn, (string)button.Attribute("onAction"), new RibbonControl { Id = (string)button.Attribute("id") });
                }
            }

            foreach (var mail in sent)
            {
                Console.WriteLine("sent: " + mail.Subject);
                outlook.Session.SentItems.Add(mail);
            }

            foreach (var addIn in addIns)
                addIn.OnBeginShutdown(ref custom);
            foreach (var addIn in addIns)
                addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);

            foreach (var folder in new[] { outlook.Session.Inbox, outlook.Session.SentItems })
                Print(folder);
            return 0;
        }

        /// <summary>Creates each add-in with LoadBehavior 3, as COM would from its ProgId: HKCR\ProgId\CLSID, then
        /// HKCR\CLSID\{guid}\InprocServer32 (CodeBase, Class).</summary>
        static List<IDTExtensibility2> LoadAddIns()
        {
            var addIns = new List<IDTExtensibility2>();
            // Only HKLM is read, while Outlook also loads the add-ins registered under HKCU.
            foreach (var root in new[] { @"Software\Microsoft\Office\Outlook\AddIns", @"Software\Wow6432Node\Microsoft\Office\Outlook\AddIns" })
                using (var key = Registry.LocalMachine.OpenSubKey(root))
                    foreach (var progId in key?.GetSubKeyNames() ?? new string[0])
                    {
                        // Only a LoadBehavior of exactly the number 3 counts, while Outlook also
                        // acts on other values, such as those for loading on demand.
                        if (!Equals(key.OpenSubKey(progId).GetValue("LoadBehavior"), 3)) continue;
                        var clsid = Registry.ClassesRoot.OpenSubKey(progId + @"\CLSID")?.GetValue("") as string;
                        var server = clsid == null ? null : Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32");
                        if (server == null)
                        {
                            Console.WriteLine("add-in " + progId + " is not registered for COM");
                            continue;
                        }
                        var path = new Uri((string)server.GetValue("CodeBase")).LocalPath;
                        // The assembly is found only through CodeBase, and the Assembly and
                        // RuntimeVersion values are not read. A key without CodeBase makes the Uri
                        // constructor throw, while COM would look the assembly up by its Assembly
                        // value.
                        var addIn = Assembly.LoadFrom(path).CreateInstance((string)server.GetValue("Class"));
                        Console.WriteLine("loaded " + progId + " from " + path);
                        addIns.Add((IDTExtensibility2)addIn);
                    }
            return addIns;
        }

        /// <summary>Calls a ribbon callback. Like Outlook, an error in the add-in's callback is reported and the host
        /// goes on.</summary>
        static object Call(object addIn, string callback, params object[] args)
        {
            try
            {
                return addIn.GetType().GetMethod(callback).Invoke(addIn, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("callback " + callback + " failed: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
                return null;
            }
        }

        static void Print(OutlookFolder folder)
        {
            foreach (var mail in folder.Contents.List)
                Console.WriteLine("folder " + folder.Path + ": " + mail.Subject + " [" + mail.Categories + "]");
            foreach (var view in folder.TableViews.OfType<OutlookTableView>())
                Console.WriteLine("folder " + folder.Path + " view " + view.Name + ": " + string.Join(", ", view.Columns));
            foreach (var sub in folder.SubFolders.List)
                Print(sub);
        }
    }
}
