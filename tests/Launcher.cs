/*
 * Shared helpers find the repository root by walking up to Data/Autorun.xml, make scratch folders,
 * load the strings and open Main, and reach protected or private members by reflection. TestServer
 * gives each test a loopback HTTP server on a free port. Tests run one at a time because they
 * share the current directory, the static Program.m_DB and the registry folder set in the static
 * constructor.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AutorunApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutorunApp.Tests
{
    // Starts the launcher as Program.Main joins it: "-path src" makes ..\Data the root's Data/.
    static class Launcher
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so FindRoot runs
        /// before the registry variable is set; it makes no registry call.
        /// </summary>
        public static readonly string Root = FindRoot();

        static Launcher()
        {
            // The registry lives in a scratch folder, set before the first registry call.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        static string FindRoot()
        {
            DirectoryInfo kDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Starts with the base directory itself and stops at the nearest folder holding
            // Data/Autorun.xml.
            while (!File.Exists(Path.Combine(kDir.FullName, "Data", "Autorun.xml")))
                kDir = kDir.Parent;
            return kDir.FullName;
        }

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets a new folder
            // name.
            string strPath = Path.Combine(Path.GetTempPath(), "autorun-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strPath);
            return strPath;
        }

        // A root of its own with a copy of the shipped Data/ and an empty src/ to start from.
        public static string CopyRoot()
        {
            string strRoot = NewFolder();
            // src stays empty; it exists to be the current directory from which ..\Data is read.
            Directory.CreateDirectory(Path.Combine(strRoot, "src"));
            Directory.CreateDirectory(Path.Combine(strRoot, "Data"));
            foreach (string strFile in Directory.GetFiles(Path.Combine(Root, "Data")))
                File.Copy(strFile, Path.Combine(strRoot, "Data", Path.GetFileName(strFile)));
            return strRoot;
        }

        public static void UseStrings(string strRoot)
        {
            Directory.SetCurrentDirectory(Path.Combine(strRoot, "src"));
            // Replaces the static string table that every form reads, so it must happen before any
            // form is built.
            Program.m_DB = new DB("..\\Data\\Strings.xml");
        }

        public static Main Start(string strRoot)
        {
            UseStrings(strRoot);
            Main kForm = new Main();
            kForm.Show();
            return kForm;
        }

        public static void Click(Control kControl)
        {
            // Calls the protected OnMouseClick so the control's MouseClick handlers run with a
            // left click at (5, 5), with no real input.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(kControl, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
        }

        public static T Field<T>(object kObject, string strName)
        {
            // GetField gives null when no private instance field has that name, and GetValue on it
            // then throws.
            return (T)kObject.GetType().GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kObject);
        }

        public static bool WaitFor(Func<bool> kCondition)
        {
            // Up to 200 tries 50 ms apart, about 10 s, pumping messages so work on this thread,
            // such as timers and closing forms, goes on meanwhile.
            for (int i = 0; i < 200 && !kCondition(); ++i)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            // One last check after the loop, so a condition that turns true on the final wait
            // still counts.
            return kCondition();
        }
    }

    // An HTTP server on 127.0.0.1 whose every request goes to the handler the test gives.
    class TestServer : IDisposable
    {
        private HttpListener m_kListener = new HttpListener();
        public string URL;

        public TestServer(Action<HttpListenerContext> kHandler)
        {
            // The prefix ends with '/', as HttpListener requires.
            URL = FreeURL();
            m_kListener.Prefixes.Add(URL);
            m_kListener.Start();
            // A background thread, so it cannot keep the test process alive; once Close stops the
            // listener, GetContext throws and the loop ends.
            new Thread(() =>
            {
                while (m_kListener.IsListening)
                {
                    HttpListenerContext kContext;
                    try { kContext = m_kListener.GetContext(); }
                    catch { return; }
                    // Each request gets its own thread so a stalled handler does not block the
                    // next request, and handler exceptions are swallowed here.
                    new Thread(() => { try { kHandler(kContext); } catch { } }).Start();
                }
            }) { IsBackground = true }.Start();
        }

        public static string FreeURL()
        {
            // Port 0 lets the system choose a free port, which is read back and released for the
            // caller to use.
            TcpListener kPort = new TcpListener(IPAddress.Loopback, 0);
            kPort.Start();
            int nPort = ((IPEndPoint)kPort.LocalEndpoint).Port;
            kPort.Stop();
            return "http://127.0.0.1:" + nPort + "/";
        }

        public static void Reply(HttpListenerContext kContext, string strBody)
        {
            // The length is set before writing, and Close ends the response.
            byte[] pBody = System.Text.Encoding.ASCII.GetBytes(strBody);
            kContext.Response.ContentLength64 = pBody.Length;
            kContext.Response.OutputStream.Write(pBody, 0, pBody.Length);
            kContext.Response.Close();
        }

        public void Dispose()
        {
            m_kListener.Close();
        }
    }
}
