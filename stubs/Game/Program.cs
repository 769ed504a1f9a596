// Stand-in for the game, its GameCenter and the patch installer that the launcher starts; it is
// not the game. Run plainly, it logs its file version and arguments to started.log in its current
// directory. "/register <Company> <Private> <Language> <Protection> <Distributor>" writes the
// registry key that the game's installer writes on Windows, pointing at this exe.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Game
{
    static class Program
    {
        static void Main(string[] args)
        {
            string strExe = Assembly.GetExecutingAssembly().Location;

            if (args.Length == 6 && args[0] == "/register")
            {
                RegistryKey regKey = Registry.LocalMachine.CreateSubKey("Software\\" + args[1] + "\\" + args[2]);
                regKey.SetValue("Language", args[3]);
                regKey.SetValue("Protection", args[4]);
                regKey.SetValue("Distributor", args[5]);
                regKey.SetValue("GameExe", Path.GetFileName(strExe));
                regKey.SetValue("GameDir", Path.GetDirectoryName(strExe));
                regKey.Close();
                return;
            }

            // Started through a backslash path, Location is not a usable path here: read the attribute.
            string strVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            string strLine = strVersion + " " + string.Join(" ", args);
            File.AppendAllText("started.log", strLine + Environment.NewLine);
            Console.WriteLine(strLine);
        }
    }
}
