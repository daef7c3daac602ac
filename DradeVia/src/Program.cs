/*
 * Registers or unregisters a COM add-in assembly for Word, Excel and Outlook from the command
 * line. Main first settles officeBit, the bitness of the installed Office. It finds an Office
 * executable through the App Paths registry keys and reads that executable's PE header with
 * GetBitness. That value then picks which regasm, Framework or Framework64, RegisterAsm and
 * UnRegisterAsm run. In a 64-bit process it also picks which registry view receives the add-in
 * keys. Because officeBit is static shared state, Main must set it before either regasm helper is
 * called.
 */
using System;
using System.IO;
using Microsoft.Win32;


namespace DradeVia
{
    class Program
    {
        /// <summary>
        /// Bitness of the installed Office, 32 or 64. It starts at 32 and keeps that value when the
        /// process is 32-bit or when the key that is examined has no Path value. Main's key
        /// writing, RegisterAsm and UnRegisterAsm all read it.
        /// </summary>
        public static int officeBit = 32;


        public static string Action;

        /// <summary>
        /// Reads the Machine field of a PE image's COFF header. It returns AMD64, i386 or IA64,
        /// Unknown for any other machine value, and Invalid image when the first two bytes are not
        /// the MZ signature. A missing file makes the FileStream constructor throw.
        /// </summary>
        public static string GetBitness(string strFile)
        {
            Stream fs = new FileStream(strFile,FileMode.Open);
            BinaryReader br = new BinaryReader(fs);
            ushort num1 = br.ReadUInt16();
            if(num1 == 0x5A4D) {
                // The 4-byte value at offset 0x3C of the DOS header is the file offset of the PE
                // signature.
                fs.Position = 0x3C;
                uint num2 = br.ReadUInt32();
                // The PE signature is 4 bytes long and the Machine field follows it, hence num2 +
                // 4. For example, if the value at 0x3C is 0x80, the signature sits at 0x80 and
                // Machine is read at 0x84.
                fs.Position = num2 + 4;
                var machine = br.ReadUInt16();
                if(machine == 0x8664) return "AMD64";
                else if(machine == 0x14c) return "i386";
                else if(machine == (ushort) 0x200) return "IA64";
                else return "Unknown";
             }
            else
            {
                return "Invalid image";
            }
        }
        static void Main(string[] args)
        {



            // Usage is printed for no arguments or /help. Any other first argument falls through
            // to detection and needs a second argument, the assembly path.
            if (args.Length == 0 || args[0] == "/help")
            {
                Console.WriteLine(@"DradeVia /register c:\abc\..\ZallaRix.dll");

            }
            else
            {

              // IntPtr.Size is 4 in a 32-bit process. There officeBit is set to 32 without
              // consulting the registry.
              if(IntPtr.Size == 4)
                {
                    officeBit=32;
                }
                else
                {
                    // In a 64-bit process these plain paths read the native 64-bit registry view.
                    RegistryKey WinWordkey64 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\WinWord.exe");
                    RegistryKey Excelkey64 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\Excel.exe"); RegistryKey Outlookkey64 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\Outlook.exe");

                  

                    // Only the first of Word, Excel and Outlook that has a key is examined, in
                    // that order. The others are not consulted, even if the first one lacks a Path
                    // value.
                    if ((WinWordkey64 != null || Excelkey64 != null) || Outlookkey64!=null)
                    {
                        if (WinWordkey64 != null)
                        {
                            var WinwordPath=WinWordkey64.GetValue("Path");
                            if(WinwordPath!=null)
                            {
                                // Path is joined to the exe name with no separator added, so the
                                // stored value must end with a backslash. Any result other than
                                // i386, including Unknown or Invalid image, is treated as 64-bit.
                                var bit=GetBitness(WinwordPath?.ToString()+"WinWord.exe");

                                if(bit=="i386")
                                {
                                    officeBit=32;
                                }
                                else
                                {
                                    officeBit=64;
                                }

                            }
                            WinWordkey64.Close();
                        }
                        else if (Excelkey64 != null)
                        {
                            var ExcelPath = Excelkey64.GetValue("Path");
                            if (ExcelPath != null)
                            {
                                var bit = GetBitness(ExcelPath?.ToString() + "Excel.exe");

                                if (bit == "i386")
                                {
                                    officeBit = 32;
                                }
                                else
                                {
                                    officeBit = 64;
                                }

                            }
                            Excelkey64.Close();
                        }
                        else if (Outlookkey64 != null)
                        {
                            var OutlookPath = Outlookkey64.GetValue("Path");
                            if (OutlookPath != null)
                            {
                                var bit = GetBitness(OutlookPath?.ToString() + "Outlook.exe");

                                if (bit == "i386")
                                {
                                    officeBit = 32;
                                }
                                else
                                {
                                    officeBit = 64;
                                }

                            }
                            Outlookkey64.Close();
                        }
                    }
                    else
                    {
                        // Reached only when none of the three native keys exist. Wow6432Node holds
                        // the 32-bit view, and it is checked with the same Word, Excel, Outlook
                        // priority and the same i386 test.
                        RegistryKey WinWordkey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\WinWord.exe");
                        RegistryKey Excelkey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\Excel.exe");
                        RegistryKey Outlookkey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\Outlook.exe");

                        if ((WinWordkey != null || Excelkey != null) || Outlookkey!=null)
                        {
                            if (WinWordkey != null)
                            {
                                var WinwordPath = WinWordkey.GetValue("Path");
                                if (WinwordPath != null)
                                {
                                    var bit = GetBitness(WinwordPath?.ToString() + "WinWord.exe");

                                    if (bit == "i386")
                                    {
                                        officeBit = 32;
                                    }
                                    else
                                    {
                                        officeBit = 64;
                                    }

                                }
                                WinWordkey.Close();
                            }
                            else if (Excelkey != null)
                            {
                                var ExcelPath = Excelkey.GetValue("Path");
                                if (ExcelPath != null)
                                {
                                    var bit = GetBitness(ExcelPath?.ToString() + "Excel.exe");

                                    if (bit == "i386")
                                    {
                                        officeBit = 32;
                                    }
                                    else
                                    {
                                        officeBit = 64;
                                    }
                                }
                                Excelkey.Close();
                            }
                            else
                            {
                                // No null check is needed here. The enclosing condition, with the
                                // Word and Excel keys both null, guarantees that Outlookkey is not
                                // null.
                                var OutlookPath = Outlookkey.GetValue("Path");
                                if (OutlookPath != null)
                                {
                                    var bit = GetBitness(OutlookPath?.ToString() + "Outlook.exe");

                                    if (bit == "i386")
                                    {
                                        officeBit = 32;
                                    }
                                    else
                                    {
                                        officeBit = 64;
                                    }
                                }
                                Outlookkey.Close();
                            }

                        }
                    }

                }



                // With only one argument, this indexing throws IndexOutOfRangeException.
                string strFileNmPath = args[1];

                // /register and /unregister are separate ifs rather than else-if. An unrecognised
                // command runs detection and then does nothing.
                if(args[0]== "/register")
                {
                    // RegisterAsm blocks until regasm exits, so the keys below are written only
                    // afterwards. Its exit code is not checked, so the keys are written even if
                    // regasm failed.
                    RegisterAsm(strFileNmPath);
                    // In a 32-bit process on 64-bit Windows, WOW64 redirects these SOFTWARE paths
                    // to the 32-bit view, so the plain path serves that case as well.
                    if (IntPtr.Size == 4)
                    {
                        // Each application gets a ZallaRix.Connect key under its AddIns key,
                        // holding Description, FriendlyName and a DWORD LoadBehavior of 3.
                        // CreateSubKey opens the key if it already exists, so running again
                        // overwrites the same values.
                        RegistryKey regKeyWord = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\Word\AddIns\ZallaRix.Connect");
                        regKeyWord.SetValue("Description", "ZallaRix");
                        regKeyWord.SetValue("FriendlyName", "ZallaRix");
                        regKeyWord.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                        regKeyWord.Close();
                        regKeyWord = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\Excel\AddIns\ZallaRix.Connect");
                        regKeyWord.SetValue("Description", "ZallaRix");
                        regKeyWord.SetValue("FriendlyName", "ZallaRix");
                        regKeyWord.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                        regKeyWord.Close();
                        regKeyWord = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\Outlook\AddIns\ZallaRix.Connect");
                        regKeyWord.SetValue("Description", "ZallaRix");
                        regKeyWord.SetValue("FriendlyName", "ZallaRix");
                        regKeyWord.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                        regKeyWord.Close();
                    }
                    else {
                        // A 64-bit process names Wow6432Node explicitly for 32-bit Office, because
                        // its plain SOFTWARE path is the native view.
                        if (officeBit == 32)
                        {
                            RegistryKey regKeyWord = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Office\Word\AddIns\ZallaRix.Connect");
                            regKeyWord.SetValue("Description", "ZallaRix");
                            regKeyWord.SetValue("FriendlyName", "ZallaRix");
                            regKeyWord.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                            regKeyWord.Close();
                            regKeyWord = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Office\Excel\AddIns\ZallaRix.Connect");
                            regKeyWord.SetValue("Description", "ZallaRix");
                            regKeyWord.SetValue("FriendlyName", "ZallaRix");
                            regKeyWord.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                            regKeyWord.Close();
                            regKeyWord = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Office\Outlook\AddIns\ZallaRix.Connect");
                            regKeyWord.SetValue("Description", "ZallaRix");
                            regKeyWord.SetValue("FriendlyName", "ZallaRix");
                            regKeyWord.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                            regKeyWord.Close();
                        }
                        else
                        {
                            // For 64-bit Office the plain path is used, which a 64-bit process
                            // reaches in the native view.
                            RegistryKey regKeyWord = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\Word\AddIns\ZallaRix.Connect");
                            regKeyWord.SetValue("Description", "ZallaRix");
                            regKeyWord.SetValue("FriendlyName", "ZallaRix");
                            regKeyWord.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                            regKeyWord.Close();
                            regKeyWord = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\Excel\AddIns\ZallaRix.Connect");
                            regKeyWord.SetValue("Description", "ZallaRix");
                            regKeyWord.SetValue("FriendlyName", "ZallaRix");
                            regKeyWord.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                            regKeyWord.Close();
                            regKeyWord = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\Outlook\AddIns\ZallaRix.Connect");
                            regKeyWord.SetValue("Description", "ZallaRix");
                            regKeyWord.SetValue("FriendlyName", "ZallaRix");
                            regKeyWord.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                            regKeyWord.Close();
                        }
                    }
                }
                if (args[0] == "/unregister")
                {
                    // The regasm unregistration runs first and finishes before the add-in keys are
                    // removed.
                    UnRegisterAsm(strFileNmPath);
                    if (IntPtr.Size == 4)
                    {
                        // Passing false makes DeleteSubKey ignore a missing key. Unregistering
                        // twice, or when only some keys exist, therefore does not throw.
                        Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Microsoft\Office\Word\AddIns\ZallaRix.Connect", false);
                        Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Microsoft\Office\Excel\AddIns\ZallaRix.Connect", false);
                        Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Microsoft\Office\Outlook\AddIns\ZallaRix.Connect", false);
                    }
                    else
                    {
                        // Uses the same view choice as registration. Keys are removed from where
                        // /register put them only when detection gives the same officeBit both
                        // times.
                        if (officeBit == 32)
                        {
                            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Office\Word\AddIns\ZallaRix.Connect", false);
                            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Office\Excel\AddIns\ZallaRix.Connect", false);
                            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Office\Outlook\AddIns\ZallaRix.Connect", false);
                        }
                        else
                        {
                            
                            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Microsoft\Office\Word\AddIns\ZallaRix.Connect", false);
                            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Microsoft\Office\Excel\AddIns\ZallaRix.Connect", false);
                            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Microsoft\Office\Outlook\AddIns\ZallaRix.Connect", false);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Runs regasm on the assembly with /codebase and a type library named from the file. It
        /// picks the 32-bit or 64-bit Framework regasm from officeBit and blocks until that process
        /// exits.
        /// </summary>
        public static void RegisterAsm(string lstrFileNmPath)
        {
            FileInfo objFile = new FileInfo(lstrFileNmPath);

            // The type library name is the text before the first dot of the file name.
            // "ZallaRix.dll" gives "ZallaRix.tlb", and "Veltevik.Office.dll"
            // gives "Veltevik.tlb".
            string[] lastrNms = objFile.Name.Split(".".ToCharArray());
            // The Hashtable indexer returns null for a missing key, so the uppercase spelling is
            // tried next. If both are missing, WinDir stays null, and the concatenation below
            // treats it as empty, giving a path that starts at \Microsoft.NET.
            object WinDir = Environment.GetEnvironmentVariables()["windir"];
            if (WinDir == null)
            {
                WinDir = Environment.GetEnvironmentVariables()["WINDIR"];
            }
            // officeBit 32 selects the Framework directory and any other value selects
            // Framework64, both under the fixed v4.0.30319 folder. Example: with WinDir C:\Windows
            // and file C:\abc\ZallaRix.dll, the arguments are /silent "C:\abc\ZallaRix.dll"
            // /tlb:ZallaRix.tlb /codebase "C:\abc\ZallaRix.dll".
            if (officeBit == 32)
            {
                System.Diagnostics.Process regAsmPro = System.Diagnostics.Process.Start(
                          WinDir + @"\Microsoft.NET\Framework\v4.0.30319\regasm.exe",
                          "/silent " + "\"" + lstrFileNmPath + "\" " + "/tlb:" + lastrNms[0] + ".tlb " +
                          "/codebase " + "\"" + lstrFileNmPath + "\"");
                regAsmPro.WaitForExit();
            }
            else
            {
                System.Diagnostics.Process regAsmPro1 = System.Diagnostics.Process.Start(
                         WinDir + @"\Microsoft.NET\Framework64\v4.0.30319\regasm.exe",
                         "/silent " + "\"" + lstrFileNmPath + "\" " + "/tlb:" + lastrNms[0] + ".tlb " +
                         "/codebase " + "\"" + lstrFileNmPath + "\"");
                regAsmPro1.WaitForExit();
            }
        }


        /// <summary>
        /// Mirrors RegisterAsm. It runs the regasm chosen by officeBit with /unregister /silent on
        /// the quoted path and waits for it to exit.
        /// </summary>
        public static void UnRegisterAsm(string lstrFileNmPath)
        {
            FileInfo lobjFile = new FileInfo(lstrFileNmPath);

            string[] lastrNms = lobjFile.Name.Split(".".ToCharArray());

            object WinDir = Environment.GetEnvironmentVariables()["windir"];
            if (WinDir == null)
            {
                WinDir = Environment.GetEnvironmentVariables()["WINDIR"];
            }

            // officeBit should hold the value it had at registration, so that the same Framework
            // or Framework64 regasm handles the unregistration.
            if (officeBit == 32)
            {
                System.Diagnostics.Process regAsmPro = System.Diagnostics.Process.Start(
                           WinDir + @"\Microsoft.NET\Framework\v4.0.30319\regasm.exe",
                           "/unregister /silent " + "\"" + lstrFileNmPath + "\"");
                regAsmPro.WaitForExit();
            }
            else
            {
                System.Diagnostics.Process regAsmPro1 = System.Diagnostics.Process.Start(
                         WinDir + @"\Microsoft.NET\Framework64\v4.0.30319\regasm.exe",
                         "/unregister /silent " + "\"" + lstrFileNmPath + "\"");
                regAsmPro1.WaitForExit();

            }
        }

    }
}
