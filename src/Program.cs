/*
 * Parses command-line switches into flags, then prints whichever reports were asked for, in a
 * fixed order: machine name, running processes, installed software, drives, and a recursive scan
 * for executables. All reports go to the console. Each section reads its flags only after the
 * whole argument list has been parsed. The help text does not stop the reports from running.
 * Unless quiet mode is chosen, the program waits for a key at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace inaudit {
    class Program {

        static void Main(string[] args) {

            // Each flag starts off, except q. q starts on, so the closing key prompt appears
            // unless -q clears it.
            bool n = false, h = false, p = false, s = false, d = false, e = false, q = true;
           
            //Check command Line
            if (args.Length > 0) {
                for (int c = 0; c < args.Length; c++) {
                    // Only the first two characters are matched, so "-pxyz" acts as "-p". An
                    // argument shorter than two characters is compared whole, so it falls to the
                    // default case.
                    switch (args[c].Length < 2 ? args[c] : args[c].Substring(0, 2)) {
                        case "-?":
                            h = true; break;
                        case "-n":
                            n = true; break;
                        case "-p":
                            p = true; break;
                        case "-s":
                            s = true; break;
                        case "-d":
                            d = true; break;
                        case "-e":
                            e = true; break;
                        case "-q":
                            q = false; break;
                        default:
                            // Any unrecognised argument turns help on but does not cancel the
                            // flags set by the other arguments.
                            h = true; break;
                    }
                }
            } else h = true ; 

            // Help shows when there are no arguments or any argument is unknown. The reports that
            // follow still run for any valid flags.
            if (h) {
                System.Console.WriteLine("IN Small Audit: v1.0.0");
                System.Console.WriteLine("Easy to script auditing agent.");
                System.Console.WriteLine("Copyright Frostline Labs, www.frostlinelabs.example");
                System.Console.WriteLine("");

                System.Console.WriteLine();
                System.Console.WriteLine("Usage: ");
                System.Console.WriteLine("c:>agent -options ");
                System.Console.WriteLine("         Returns information about the machine running the program");
                System.Console.WriteLine();

                System.Console.WriteLine("Options: ");
                System.Console.WriteLine("-n       Show Machine Name");
                System.Console.WriteLine("-p       Show All Running Processes");
                System.Console.WriteLine("-s       Show Installed Software");
                System.Console.WriteLine("-d       Show Drive Information");
                System.Console.WriteLine("-e       Searches the C:\\ drive to List All Exe Files on the current machine");
                System.Console.WriteLine("-q       Quiet, do not prompt to hit any key to exit program");
                System.Console.WriteLine("-?       Display this help screen");
                System.Console.WriteLine();

                System.Console.WriteLine("Examples: ");
                System.Console.WriteLine("c:>agent -p");
                System.Console.WriteLine("         Displays all Running Process on the current machine");
                System.Console.WriteLine("c:>agent -d -q");
                System.Console.WriteLine("         Shows drive information on the current machine, then exit when finished.");
                System.Console.WriteLine();

            }

            //Show machine
            if (n)
                System.Console.WriteLine("INAUDIT " + Environment.MachineName + " " + DateTime.Now.ToShortTimeString());

            //Show running process
            if (p) {
                // Only process names are printed, so several instances of one program show up as
                // repeated lines.
                Process[] allProcesses = Process.GetProcesses();
                System.Console.WriteLine("All Running Programs");
                foreach (Process p1 in allProcesses) {
                    System.Console.WriteLine(p1.ProcessName);
                }
                System.Console.WriteLine();                
            }
           
            //Show instaleld software
            if (s) {
                System.Console.WriteLine("All Installed Programs");
                // Per-machine installer product entries are read from the local machine hive. Each
                // subkey name identifies one product.
                String regkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";
                RegistryKey rKey = Registry.LocalMachine.OpenSubKey(regkey);
                String[] names = rKey.GetSubKeyNames();

                for (int i = 0; i < names.Length; i++) {                    
                    // Starts out empty so that a product whose lookup throws still fails the check
                    // below.
                    String displayName="";
                    try {
                        // Each product key is opened under rKey and closed after use. A missing
                        // subkey throws here and the catch leaves displayName empty; a missing
                        // value leaves it null. Either way that product is skipped.
                        using (RegistryKey pKey = rKey.OpenSubKey(names[i]))
                        using (RegistryKey iKey = pKey.OpenSubKey("InstallProperties"))
                            displayName = (String)iKey.GetValue("DisplayName");
                    }catch(Exception) {

                    }
                    // Entries with no DisplayName, null or empty, print nothing, so the count of
                    // printed lines can be lower than the count of product keys.
                    if (!String.IsNullOrEmpty(displayName))
                    System.Console.WriteLine(displayName);
                }

                System.Console.WriteLine();
            }


            //Show drive information
            if (d){
                System.Console.WriteLine("All Logical Drives");
                // Entries come back as root paths such as "C:\\". The first character, "C", is
                // enough for DriveInfo.
                string[] drives = Environment.GetLogicalDrives();
                foreach (String s1 in drives) {
                    
                    try {
                        System.Console.WriteLine("Letter:" + s1);
                        DriveInfo di = new DriveInfo(s1.Substring(0, 1));
                        // A drive that isn't ready, such as an empty removable drive, gets only
                        // its type printed. Free space and total size are not requested for it.
                        if (di.IsReady) {
                            System.Console.WriteLine("Free:" + di.AvailableFreeSpace);
                            System.Console.WriteLine("Size:" + di.TotalSize);
                            System.Console.WriteLine("Type:" + di.DriveType);
                        }
                        else System.Console.WriteLine("Type:" + di.DriveType);
                    }catch(Exception e1) {
                        // The full exception text is printed, and the loop goes on to the next
                        // drive letter.
                        System.Console.WriteLine(e1.ToString());
                    }

                }
                System.Console.WriteLine();

            }

            //Search entire drive for exe files
            if (e) {
                // Only the C: drive is scanned, starting at its root, whatever the drive report
                // listed.
                DirSearch("c:\\");
            }

            // The pause keeps a console window that was launched on its own from closing before
            // the output can be read.
            if (q) {
                System.Console.WriteLine("Press Any Key to Exit");
                System.Console.ReadKey();
            }

        }

        /// <summary>
        /// Depth-first walk: it lists the executables directly in one directory, then recurses into
        /// each subdirectory in turn. If GetFiles throws, none of this directory's subdirectories
        /// are visited either.
        /// </summary>
        static void DirSearch(string sDir) {
            try {
                // An exception here ends the scan of this directory only. The message is
                // printed and the caller carries on with its next sibling.
                foreach (string f in Directory.GetFiles(sDir, "*.exe")) {
                    System.Console.WriteLine(f);
                }
                foreach (string d in Directory.GetDirectories(sDir)) {
                    // Each recursive call has its own try block, so an unreadable subtree is
                    // reported and skipped without stopping the rest of the scan.
                    DirSearch(d);
                }
            }
            catch (System.Exception excpt) {
                System.Console.WriteLine(excpt.Message);
            }
        }
    }
}
