// Stand-in for regasm.exe, the Windows tool that registers an assembly for COM. It records its command line in
// regasm.log beside itself, then writes (or with /unregister deletes) what regasm writes for each public COM class
// with a public default constructor: HKCR\<ProgId>\CLSID and HKCR\CLSID\{guid}\InprocServer32 with Class, Assembly,
// RuntimeVersion and, with /codebase, CodeBase. No type library is made (/tlb is ignored).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        var assembly = args.FirstOrDefault(File.Exists);
        if (assembly == null)
        {
            Console.Error.WriteLine("RegAsm : error RA0000 : Unable to locate input assembly in '" + string.Join(" ", args) + "'");
            return 100;
        }
        var log = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "regasm.log");
        File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
        Assembly asm;
        try { asm = Assembly.LoadFrom(assembly); }
        catch (BadImageFormatException)
        {
            Console.Error.WriteLine("RegAsm : error RA0000 : Failed to load '" + assembly + "' because it is not a valid .NET assembly");
            return 100;
        }
        bool unregister = args.Contains("/unregister", StringComparer.OrdinalIgnoreCase);
        bool codebase = args.Contains("/codebase", StringComparer.OrdinalIgnoreCase);
        foreach (var type in asm.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && ComVisible(t) && t.GetConstructor(Type.EmptyTypes) != null))
        {
            var progId = type.GetCustomAttribute<ProgIdAttribute>()?.Value ?? type.FullName;
            var clsid = "{" + type.GUID.ToString().ToUpperInvariant() + "}";
            if (unregister)
            {
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
                Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + clsid, false);
                continue;
            }
            using (var key = Registry.ClassesRoot.CreateSubKey(progId))
            {
                key.SetValue("", type.FullName);
                key.CreateSubKey("CLSID").SetValue("", clsid);
            }
            using (var key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid))
            {
                key.SetValue("", type.FullName);
                key.CreateSubKey("ProgId").SetValue("", progId);
                var server = key.CreateSubKey("InprocServer32");
                server.SetValue("", "mscoree.dll");
                server.SetValue("ThreadingModel", "Both");
                server.SetValue("Class", type.FullName);
                server.SetValue("Assembly", asm.FullName);
                server.SetValue("RuntimeVersion", asm.ImageRuntimeVersion);
                if (codebase) server.SetValue("CodeBase", new Uri(Path.GetFullPath(assembly)).AbsoluteUri);
            }
        }
        Console.WriteLine(unregister ? "Types un-registered successfully" : "Types registered successfully");
        return 0;
    }

    /// <summary>ComVisible on the class, else on the assembly; visible when neither says.</summary>
    static bool ComVisible(Type t) =>
        (t.GetCustomAttribute<ComVisibleAttribute>() ?? t.Assembly.GetCustomAttribute<ComVisibleAttribute>())?.Value ?? true;
}
