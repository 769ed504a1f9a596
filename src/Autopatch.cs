/*
 * Checks a web service for a newer build of the game and, when one is offered, downloads the
 * installer with a progress dialog and runs it. QueryVersion starts a background thread that sends
 * the game, protection, version, master and comments values as query parameters, parses the XML
 * reply and records the version state and the download URL. IsUpdated and IsMandatory spin until
 * that thread ends, so QueryVersion must be called first unless the status is NOT_INSTALLED.
 * DownloadAndInstall shows ProgressForm modally, streams the file into the user's documents folder
 * on a second thread, and on success launches it and exits the process.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Threading;

using Microsoft.Win32;


namespace AutorunApp
{
    /// <summary>
    /// Matches the arguments DownloadCallback passes through m_kProgressForm.m_DelegateProgress:
    /// file name, bytes so far, and ContentLength, which is -1 when the server sends no length.
    /// </summary>
    public delegate void DelegateProgress(string strFile, long downloaded, long total);

    class Autopatch
    {
        /// <summary>
        /// NONE until QueryVersion runs, UPDATING while its thread works, DONE afterwards;
        /// NOT_INSTALLED is set only through IsInstalled and makes QueryVersion do nothing,
        /// IsUpdated return true and IsMandatory return false.
        /// </summary>
        enum EUpdateStatus
        {
            NONE,
            UPDATING,
            DONE,
            NOT_INSTALLED
        }

        /// <summary>
        /// UNKNOWN means both "not asked yet" and any network or parsing failure; IsUpdated treats
        /// it like UPDATED, so a failed check reports the build as current.
        /// </summary>
        enum EVersion
        {
            UNKNOWN,
            UPDATED,
            OBSOLETE_FACULTATIVE,
            OBSOLETE_MANDATORY
        }

#region Parameters

        private Thread m_QueryVersionThread;
        private EUpdateStatus m_eUpdateStatus;
        private EVersion m_eVersion;
        /// <summary>
        /// Taken from the file attribute of the reply; set only when the reply offers a download.
        /// </summary>
        private string m_strDownloadURL;
        private Thread m_DownloadThread;
        private ProgressForm m_kProgressForm;

        /// <summary>
        /// Setting true does nothing; once false, the status cannot go back to the query path.
        /// </summary>
        public bool IsInstalled
        {
            get { return m_eUpdateStatus == EUpdateStatus.NOT_INSTALLED ? false : true; }
            set { if (value == false) m_eUpdateStatus = EUpdateStatus.NOT_INSTALLED; }
        }

        private string m_strURL = "http://updates.examplestudio.example/patch_test.php";
        public string URL
        {
            get { return m_strURL; }
            set { m_strURL = value; }
        }

        private string m_strGame = "Default";
        public string Game
        {
            get { return m_strGame; }
            set { m_strGame = value; }
        }

        private string m_strVersion = "0.0.0.1";
        public string Version
        {
            get { return m_strVersion; }
            set { m_strVersion = value; }
        }

        private string m_strProtection = "noprotec";
        public string Protection
        {
            get { return m_strProtection; }
            set { m_strProtection = value; }
        }

        private string m_strMaster = "examplestudio";
        public string Master
        {
            get { return m_strMaster; }
            set { m_strMaster = value; }
        }

        private string m_strComments = "";
        public string Comments
        {
            get { return m_strComments; }
            set { m_strComments = value; }
        }

        /// <summary>
        /// Full local path of the installer, written by the download thread and read by
        /// DownloadAndInstall after that thread stops.
        /// </summary>
        string m_strDownloadedFile;

#endregion Parameters


        public Autopatch()
        {
            m_eVersion = EVersion.UNKNOWN;
            m_QueryVersionThread = null;
            m_eUpdateStatus = EUpdateStatus.NONE;
        }


#region Requests

        /// <summary>
        /// Starts only from NONE, so a repeated call, or a call after IsInstalled was set false,
        /// starts no second thread.
        /// </summary>
        public void QueryVersion()
        {
            if (m_eUpdateStatus == EUpdateStatus.NONE)
            {
                m_eUpdateStatus = EUpdateStatus.UPDATING;
                m_QueryVersionThread = new Thread(QueryVersionCallback);
                m_QueryVersionThread.Start();
            }
        }

        /// <summary>
        /// Writes m_eVersion and m_strDownloadURL before setting DONE; callers read them only after
        /// this thread has ended.
        /// </summary>
        void QueryVersionCallback()
        {
            // Create the request
            string strPost = m_strURL;
            strPost += "?game=" + Uri.EscapeDataString(m_strGame);
            strPost += "&protection=" + Uri.EscapeDataString(m_strProtection);
            strPost += "&version=" + Uri.EscapeDataString(m_strVersion);
            strPost += "&master=" + Uri.EscapeDataString(m_strMaster);
            strPost += "&comments=" + Uri.EscapeDataString(m_strComments);

            // Initialize the web request with the request
            try
            {
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(strPost);

                // Get the Response object and response stream
                HttpWebResponse myWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                Stream myStream = myWebResponse.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myStream, Encoding.ASCII);

                // Read the result
                string strResponse = myStreamReader.ReadToEnd();
                myWebResponse.Close();

                // Load the XML response
                XmlDocument myXmlDocument = new XmlDocument();
                // With no resolver, external DTDs or entities named in the reply are not fetched.
                myXmlDocument.XmlResolver = null;
                Console.Write(strResponse);
                myXmlDocument.LoadXml(strResponse);

                // A download element marks the build as obsolete; its absence means current. If
                // mandatory or file is missing, SelectSingleNode returns null, .Value throws, and
                // the catch records UNKNOWN.
                if(myXmlDocument.SelectSingleNode("autopatch/download") != null)
                {
                    // Only the exact string "1" counts as mandatory; any other value makes the
                    // update optional.
                    bool bMandatory = myXmlDocument.SelectSingleNode("autopatch/download/@mandatory").Value == "1";
                    m_strDownloadURL = myXmlDocument.SelectSingleNode("autopatch/download/@file").Value;
                    if (bMandatory)
                        m_eVersion = EVersion.OBSOLETE_MANDATORY;
                    else
                        m_eVersion = EVersion.OBSOLETE_FACULTATIVE;
                }
                else
                {
                    m_eVersion = EVersion.UPDATED;
                }
            }
            catch
            {
                // Reached on an unreachable server, an HTTP error status or a reply that is not
                // valid XML.
                m_eVersion = EVersion.UNKNOWN;
            }

            m_eUpdateStatus = EUpdateStatus.DONE;
        }

        /// <summary>
        /// Yields the time slice in a loop until the query thread ends; the thread field is null if
        /// QueryVersion was never called.
        /// </summary>
        public bool IsUpdated()
        {
            if (m_eUpdateStatus == EUpdateStatus.NOT_INSTALLED)
                return true;

            // Wait the end of the query
            while (m_QueryVersionThread.IsAlive)
                Thread.Sleep(0);

            // Return the result
            return m_eVersion == EVersion.UPDATED || m_eVersion == EVersion.UNKNOWN;
        }

        /// <summary>
        /// Uses the same wait; optional updates and UNKNOWN both give false.
        /// </summary>
        public bool IsMandatory()
        {
            if (m_eUpdateStatus == EUpdateStatus.NOT_INSTALLED)
                return false;

            // Wait the end of the query
            while (m_QueryVersionThread.IsAlive)
                Thread.Sleep(0);

            // Return the result
            return m_eVersion == EVersion.OBSOLETE_MANDATORY;
        }
 
        /// <summary>
        /// Blocks in ShowDialog until the form closes. Cancel stops the download thread and deletes
        /// the partial file; any other result waits for the thread, runs the file with strArgs, and
        /// ends the application.
        /// </summary>
        public void DownloadAndInstall(string strArgs)
        {
            m_kProgressForm = new ProgressForm();

            m_DownloadThread = new Thread(DownloadCallback);
            // Invoke needs the dialog's window, which ShowDialog makes: start once it is shown.
            m_kProgressForm.Shown += delegate { m_DownloadThread.Start(); };

            DialogResult eDialogResult = m_kProgressForm.ShowDialog();
            if (eDialogResult == DialogResult.Cancel)
            {
                // Kill the thread if it is still alive
                if (m_DownloadThread.IsAlive)
                {
                    // Join waits until the aborted thread has actually stopped before the file is
                    // deleted below.
                    m_DownloadThread.Abort();
                    m_DownloadThread.Join();
                }

                // Delete the unfinished file
                if (File.Exists(m_strDownloadedFile))
                {
                    File.Delete(m_strDownloadedFile);
                    return;
                }
            }
            else
            {
                // The dialog closes on the last bytes read: wait until they are written and the file closed
                m_DownloadThread.Join();

                // Execute the installer
                Process myProcess = new Process();
                ProcessStartInfo myStartInfo = myProcess.StartInfo;
                myStartInfo.FileName = m_strDownloadedFile;
                myStartInfo.Arguments = strArgs;
                myProcess.Start();

                // Ends this process straight after the installer starts, so control never returns
                // to the caller.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Streams the response in 8192-byte blocks into the documents folder and reports progress
        /// to the form through Invoke after every read.
        /// </summary>
        void DownloadCallback()
        {
            // Connect to URL
            HttpWebRequest myHttpWebRequest;
            HttpWebResponse myHttpWebResponse;
            try
            {
                myHttpWebRequest = (HttpWebRequest)WebRequest.Create(m_strDownloadURL);
                myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
            }
            catch
            {
                // Server unreachable or HTTP error: nothing is downloaded, the dialog waits for Cancel
                return;
            }

            // The local name is the last path segment of the request's final address, without the
            // query string: a URL ending in /files/setup.exe gives setup.exe.
            FileInfo myFileInfo = new FileInfo(myHttpWebRequest.Address.LocalPath);
            string strFile = myFileInfo.Name;

            // Initialize progress bar
            m_kProgressForm.Invoke(m_kProgressForm.m_DelegateProgress, strFile, 0, myHttpWebResponse.ContentLength);

            // Initialize buffer
            const int nBufferSize = 8192;
            byte[] pBuffer = new byte[nBufferSize];
            // Both counters are long so they can be compared with ContentLength, which is a long.
            long nDownloaded = 0, nRead = 0;

            // Initialize streams
            Stream myHttpFile;
            BinaryReader myHttpReader;
            FileStream myFile;
            BinaryWriter myWriter;

            // Initialize HTTP stream
            myHttpFile = myHttpWebResponse.GetResponseStream();
            myHttpReader = new BinaryReader(myHttpFile);

            // Initialize FILE stream
            m_strDownloadedFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + strFile;
            // FileMode.Create truncates a file of the same name left by an earlier download.
            myFile = new FileStream(m_strDownloadedFile, FileMode.Create);
            myWriter = new BinaryWriter(myFile);

            // Download and update progress bar
            try
            {
                // Stops when Read returns 0 or the total reaches ContentLength; when ContentLength
                // is -1 the second test never matches, so only the end of the stream stops the
                // loop.
                do
                {
                    // Read may return fewer than 8192 bytes, so only nRead bytes are counted and
                    // written.
                    nRead = myHttpFile.Read(pBuffer, 0, nBufferSize);
                    nDownloaded += nRead;
                    // Update progress bar
                    try
                    { m_kProgressForm.Invoke(m_kProgressForm.m_DelegateProgress, strFile, nDownloaded, myHttpWebResponse.ContentLength); }
                    catch { }

                    // Progress is reported before the write, so the last update can close the
                    // dialog while these bytes are still being written, which is why
                    // DownloadAndInstall joins this thread.
                    if (nRead != 0) myWriter.Write(pBuffer, 0, (int)nRead);
                }
                while (nRead != 0 && nDownloaded != myHttpWebResponse.ContentLength);

                myHttpFile.Close();
                myHttpReader.Close();
                myFile.Close();
                myWriter.Close();
            }
            catch
            {
                // Any exception during the transfer, including the abort from Cancel, closes the
                // same streams and leaves the partial file for DownloadAndInstall to delete.
                myHttpFile.Close();
                myHttpReader.Close();
                myFile.Close();
                myWriter.Close();
            }
        }

        public void InstallPatch()
        {
        }

        public void CancelDownload()
        {
        }

#endregion Requests
    }
}
