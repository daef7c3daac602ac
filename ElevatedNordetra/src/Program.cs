/*
 * Writes user and machine settings into the Windows registry from command-line arguments, and does
 * nothing unless the first argument is the "/usersettings" switch. Each following argument has the
 * form name:value, and its name picks the registry key and the value type to store. URL and folder
 * settings are stored as strings. Hot-key modifier flags become 1 or 0, and hot-key key codes are
 * parsed to integers. Each setting's write is wrapped in its own try block, so a failing write
 * prints its message and the loop moves on to the next argument.
 */
using System;
using Microsoft.Win32;

namespace ElevatedNordetra
{
    class Program
    {
        /// <summary>
        /// The only entry point, with no return value; errors are reported only as console text.
        /// </summary>
        static void Main(string[] args)
        {
            // The switch must match exactly and be first; any other first argument, or no
            // arguments at all, ends the program without writing anything.
            if (args.Length > 0 && args[0] == "/usersettings")
            {
                // Starts at 1 to skip the switch itself; each argument is checked against every
                // known name, and names that match none are ignored.
                for (int index = 1; index <= args.Length - 1; index++)
                {
                    // Splits at the first colon only, so values may contain colons:
                    // "WorkingFolderLocation:C:\Data" gives name "WorkingFolderLocation" and value
                    // "C:\Data".
                    int colonLoc = args[index].IndexOf(":");
                    // With no colon, IndexOf returns -1 and this Substring throws outside any try
                    // block, so the remaining arguments are not processed.
                    string argName = args[index].Substring(0, colonLoc);
                    string argValue = args[index].Substring(colonLoc + 1);
                    if (argName == "NordetraWebUrl")
                    {
                        try
                        {
                            // This is the one setting written under LocalMachine, which applies
                            // machine-wide and normally needs administrator rights; without them
                            // the write throws and is caught below.
                            RegistryKey rk = Registry.LocalMachine.CreateSubKey("Software\\nordetra");
                            rk.SetValue(argName, argValue);
                        }
                        catch (Exception e)
                        {
                            // Only the message is printed, and the loop continues with the next
                            // argument.
                            Console.WriteLine(e.Message);
                        }
                    }

                    if (argName == "QuickFindHotKey-Ctrl")
                    {
                        try
                        {
                            RegistryKey rk =
                                Registry.CurrentUser.CreateSubKey("Software\\nordetra\\QuickFindHotKey");
                            // The comparison is case-sensitive, so only "True" stores 1, while
                            // "true", "yes" or an empty value all store 0.
                            if (argValue == "True")
                            {
                                // An int passed to SetValue is stored as a DWORD value, not as a
                                // string.
                                rk.SetValue(argName, 1);
                            }
                            else
                            {
                                rk.SetValue(argName, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                    if (argName == "QuickFindHotKey-Alt")
                    {
                        try
                        {
                            RegistryKey rk =
                                Registry.CurrentUser.CreateSubKey("Software\\nordetra\\QuickFindHotKey");
                            if (argValue == "True")
                            {
                                rk.SetValue(argName, 1);
                            }
                            else
                            {
                                rk.SetValue(argName, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                    if (argName == "QuickFindHotKey-Shift")
                    {
                        try
                        {
                            RegistryKey rk =
                                Registry.CurrentUser.CreateSubKey("Software\\nordetra\\QuickFindHotKey");
                            if (argValue == "True")
                            {
                                rk.SetValue(argName, 1);
                            }
                            else
                            {
                                rk.SetValue(argName, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                    if (argName == "QuickFindHotKey-Key")
                    {
                        try
                        {
                            RegistryKey rk =
                                Registry.CurrentUser.CreateSubKey("Software\\nordetra\\QuickFindHotKey");
                            // A non-numeric or empty value throws FormatException, and a number
                            // beyond the int range throws OverflowException; either is caught
                            // below after the subkey has already been created, so the key exists
                            // but the value is not written.
                            int intValue = Convert.ToInt32(argValue);
                            rk.SetValue(argName, intValue);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                    
                    // The search hot-key settings mirror the quick-find ones but go under their
                    // own SearchHotKey subkey, so the two hot keys are stored independently.
                    if (argName == "SearchHotKey-Ctrl")
                    {
                        try
                        {
                            RegistryKey rk =
                                Registry.CurrentUser.CreateSubKey("Software\\nordetra\\SearchHotKey");
                            // As with the quick-find flags, exactly "True" gives 1 and anything
                            // else gives 0.
                            if (argValue == "True")
                            {
                                rk.SetValue(argName, 1);
                            }
                            else
                            {
                                rk.SetValue(argName, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                    if (argName == "SearchHotKey-Alt")
                    {
                        try
                        {
                            RegistryKey rk =
                                Registry.CurrentUser.CreateSubKey("Software\\nordetra\\SearchHotKey");
                            if (argValue == "True")
                            {
                                rk.SetValue(argName, 1);
                            }
                            else
                            {
                                rk.SetValue(argName, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                    if (argName == "SearchHotKey-Shift")
                    {
                        try
                        {
                            RegistryKey rk =
                                Registry.CurrentUser.CreateSubKey("Software\\nordetra\\SearchHotKey");
                            if (argValue == "True")
                            {
                                rk.SetValue(argName, 1);
                            }
                            else
                            {
                                rk.SetValue(argName, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                    if (argName == "SearchHotKey-Key")
                    {
                        try
                        {
                            RegistryKey rk =
                                Registry.CurrentUser.CreateSubKey("Software\\nordetra\\SearchHotKey");
                            // For example, "SearchHotKey-Key:70" stores the DWORD 70, while
                            // "SearchHotKey-Key:F" fails to parse and only prints the error.
                            int intValue = Convert.ToInt32(argValue);
                            rk.SetValue(argName, intValue);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                    
                    // Folder settings go under the current user's nordetra key, the same key path
                    // that holds the hot-key subkeys.
                    if (argName == "WorkingFolderLocation")
                    {
                        try
                        {
                            RegistryKey rk =
                                Registry.CurrentUser.CreateSubKey("Software\\nordetra");
                            // The value is written only when CreateSubKey returned a key, so a
                            // null result skips the write instead of throwing.
                            if (rk != null) rk.SetValue(argName, argValue);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                    // If the same name appears more than once, each occurrence is written in
                    // argument order, so the last one wins.
                    if (argName == "CheckOutCheckInFolderLocation")
                    {
                        try
                        {
                            RegistryKey rk =
                                Registry.CurrentUser.CreateSubKey("Software\\nordetra");
                            // The value is stored as a string exactly as given after the first
                            // colon, with no path checking.
                            rk.SetValue(argName, argValue);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }
            }
        }
    }
}
