// Stand-in for regasm.exe, the Windows tool that registers an assembly for COM. There is no COM here:
// it checks that the assembly it is given exists and records its command line in regasm.log beside itself.
using System;
using System.IO;
using System.Linq;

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
        Console.WriteLine("Types registered successfully");
        return 0;
    }
}
