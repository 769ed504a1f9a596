/*
 * Starts the launcher. An optional "-path dir" sets the working directory first, because the
 * string table and the data files are opened through relative "..\Data" paths. A named mutex lets
 * only the first running instance load the strings and show the main form.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;

namespace AutorunApp
{
    static class Program
    {
        public static DB m_DB;

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            for (int i = 0; i < args.Length; ++i)
            {
                // A trailing -path with no value is ignored; with several, the last applies.
                if (args[i] == "-path" && i + 1 < args.Length)
                {
                    ++i;
                    string strPath = args[i];
                    Directory.SetCurrentDirectory(strPath);
                }
            }

            bool createdNew = false;
            Mutex oMutex = new Mutex(false, @"{Cyanide - Launcher - Autorun}", out createdNew);

            if(createdNew == true)
            {
                m_DB = new DB("..\\Data\\Strings.xml");
                Application.Run(new Main());
            }
            GC.KeepAlive(oMutex);
        }
    }
}
