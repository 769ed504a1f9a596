/*
 * Tests drive Autopatch against TestServer instances whose handler each test supplies, checking
 * the query string it sends and how the XML answer sets IsUpdated and IsMandatory. They also check
 * ProgressForm's labels, bar and closing, a failed download run directly through reflection, and a
 * cancel in mid-download. Handlers run on server threads and share captured locals with the test
 * body, so one server can give different answers over the course of a test. A test passes the
 * reflective DownloadCallback call only if nothing escapes, since Invoke would rethrow it wrapped.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AutorunApp;
using Xunit;

namespace AutorunApp.Tests
{
    public class AutopatchTests
    {
        /// <summary>
        /// Every test that queries uses the same game name and version, and asserts run right after
        /// QueryVersion, so they rely on the answer having been read by the time it returns.
        /// </summary>
        static Autopatch Query(string strURL)
        {
            Autopatch kAutopatch = new Autopatch();
            kAutopatch.URL = strURL;
            kAutopatch.Game = "ExampleGame";
            kAutopatch.Version = "1.0.0.1";
            kAutopatch.QueryVersion();
            return kAutopatch;
        }

        [Fact]
        public void AnswersDecideUpdatedAndMandatory()
        {
            string strAnswer = "<autopatch/>";
            NameValueCollection kQuery = null;
            // The lambda captures strAnswer itself, not its value, so each later assignment
            // changes what this same server replies; kQuery keeps the last request's query string.
            using (TestServer kServer = new TestServer(c => { kQuery = c.Request.QueryString; TestServer.Reply(c, strAnswer); }))
            {
                Autopatch kAutopatch = Query(kServer.URL);
                Assert.True(kAutopatch.IsUpdated());
                Assert.False(kAutopatch.IsMandatory());
                Assert.Equal("ExampleGame", kQuery["game"]);
                Assert.Equal("1.0.0.1", kQuery["version"]);
                // Query never sets Protection or Master, so these two values come from what
                // Autopatch holds on its own.
                Assert.Equal("noprotec", kQuery["protection"]);
                Assert.Equal("examplestudio", kQuery["master"]);

                // Any download element makes the game count as not updated; mandatory='1' makes it
                // mandatory.
                strAnswer = "<autopatch><download mandatory='1' file='" + kServer.URL + "files/patch.exe'/></autopatch>";
                kAutopatch = Query(kServer.URL);
                Assert.False(kAutopatch.IsUpdated());
                Assert.True(kAutopatch.IsMandatory());

                // Only the quoted flag matches "'1'", so the file URL is left as it was.
                strAnswer = strAnswer.Replace("'1'", "'0'");
                kAutopatch = Query(kServer.URL);
                Assert.False(kAutopatch.IsUpdated());
                Assert.False(kAutopatch.IsMandatory());

                // An answer that isn't XML counts as up to date.
                strAnswer = "Not found";
                Assert.True(Query(kServer.URL).IsUpdated());
            }

            // So does no server at all.
            Assert.True(Query(TestServer.FreeURL()).IsUpdated());
        }

        [Fact]
        public void NotInstalledAsksNothing()
        {
            int nRequests = 0;
            // Every request that reaches the handler is counted, whatever its path.
            using (TestServer kServer = new TestServer(c => { ++nRequests; TestServer.Reply(c, "<autopatch/>"); }))
            {
                Autopatch kAutopatch = new Autopatch();
                kAutopatch.URL = kServer.URL;
                kAutopatch.IsInstalled = false;
                kAutopatch.QueryVersion();
                Assert.True(kAutopatch.IsUpdated());
                Assert.False(kAutopatch.IsMandatory());
                // Gives a request sent in the background time to arrive before the server closes
                // and the count is checked.
                Thread.Sleep(200);
            }
            Assert.Equal(0, nRequests);
        }

        [Fact]
        public void ProgressShowsStatusAndClosesWhenDone()
        {
            // Loads the strings so the dialog's controls get their labels, such as "Cancel".
            Launcher.UseStrings(Launcher.Root);
            ProgressForm kForm = new ProgressForm();
            kForm.Show();
            Assert.Equal("Cancel", kForm.Controls["buttonCancel"].Text);

            // 524288 of 1048576 bytes is 50 percent; speed and time left depend on timing, so the
            // regex only fixes their form, and time left may be negative.
            kForm.UpdateProgress("patch.exe", 512 * 1024, 1024 * 1024);
            Assert.Equal("patch.exe", kForm.Controls["labelFile"].Text);
            Assert.Equal(50, ((ProgressBar)kForm.Controls["DownloadProgressBar"]).Value);
            Assert.Matches(@"^512 KB of 1024 KB, \d+ KB/s, -?\d+ s left$", kForm.Controls["labelStatus"].Text);

            // The last partial kilobyte is still to come.
            kForm.UpdateProgress("patch.exe", 1024 * 1024, 1024 * 1024 + 100);
            // At 1048576 of 1048676 bytes the form stays open: the download counts as finished
            // only when the two counts match.
            Assert.True(kForm.Visible);

            kForm.UpdateProgress("patch.exe", 1024 * 1024 + 100, 1024 * 1024 + 100);
            Assert.Equal(DialogResult.OK, kForm.DialogResult);
            Assert.False(kForm.Visible);

            // A patch under 1 KB.
            kForm = new ProgressForm();
            kForm.Show();
            // The bar still reads 50 when both counts are under one kilobyte.
            kForm.UpdateProgress("patch.exe", 300, 600);
            Assert.Equal(50, ((ProgressBar)kForm.Controls["DownloadProgressBar"]).Value);
            kForm.UpdateProgress("patch.exe", 600, 600);
            Assert.Equal(DialogResult.OK, kForm.DialogResult);
        }

        [Fact]
        public void FailedDownloadEndsItsThreadQuietly()
        {
            // The root path answers with a download whose URL is built from the request's own
            // scheme, host and port; any other path, such as the patch, gets a 404.
            using (TestServer kServer = new TestServer(c =>
            {
                if (c.Request.Url.AbsolutePath == "/")
                    TestServer.Reply(c, "<autopatch><download mandatory='0' file='" + c.Request.Url.GetLeftPart(UriPartial.Authority) + "/files/none.exe'/></autopatch>");
                else
                {
                    c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            }))
            {
                Autopatch kAutopatch = Query(kServer.URL);
                // The answer alone makes the game not updated, before any file is fetched.
                Assert.False(kAutopatch.IsUpdated());

                // Run as the download thread runs it: an exception that escapes ends the launcher.
                typeof(Autopatch).GetMethod("DownloadCallback", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(kAutopatch, null);
            }
        }

        [Fact]
        public void CancelDuringDownloadDeletesThePartialFile()
        {
            Launcher.UseStrings(Launcher.Root);
            // A fresh name per run, so a file left by another run cannot make File.Exists true.
            string strName = "patch-" + Guid.NewGuid().ToString("N") + ".exe";
            // The test expects the download to be written under this name in the Personal folder.
            string strFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), strName);
            // Released by the test once cancelling is done, letting the server thread abort the
            // stalled response.
            ManualResetEvent kDone = new ManualResetEvent(false);

            using (TestServer kServer = new TestServer(c =>
            {
                if (c.Request.Url.AbsolutePath != "/files/" + strName)
                {
                    TestServer.Reply(c, "<autopatch><download mandatory='0' file='" + c.Request.Url.GetLeftPart(UriPartial.Authority) + "/files/" + strName + "'/></autopatch>");
                    return;
                }
                // A patch served slowly: its first bytes, then nothing until the test ends.
                c.Response.ContentLength64 = 1 << 20;
                // 16384 bytes of the 1048576 announced are sent and flushed so the client sees
                // data; the rest never comes, and after up to 20 s the response is aborted.
                c.Response.OutputStream.Write(new byte[16384], 0, 16384);
                c.Response.OutputStream.Flush();
                kDone.WaitOne(20000);
                c.Response.Abort();
            }))
            {
                Autopatch kAutopatch = Query(kServer.URL);
                Assert.False(kAutopatch.IsUpdated());

                // Cancel once the dialog shows and the download has begun.
                System.Windows.Forms.Timer kTimer = new System.Windows.Forms.Timer();
                // A WinForms timer ticks only while a message loop runs on this thread, which here
                // means during DownloadAndInstall's dialog.
                kTimer.Interval = 100;
                int nTicks = 0;
                bool bStarted = false;
                kTimer.Tick += (s, e) =>
                {
                    ProgressForm kForm = Application.OpenForms.OfType<ProgressForm>().FirstOrDefault();
                    // Cancels as soon as the file exists, or after 100 ticks (about 10 s) without
                    // it; bStarted records which case happened.
                    if (kForm != null && (File.Exists(strFile) || ++nTicks > 100))
                    {
                        kTimer.Stop();
                        bStarted = File.Exists(strFile);
                        ((Button)kForm.Controls["buttonCancel"]).PerformClick();
                    }
                };
                kTimer.Start();
                // Returns once the cancel click has been handled.
                kAutopatch.DownloadAndInstall("/SP- /SILENT");
                kDone.Set();
                Assert.True(bStarted);
            }
            // Checked after the server is disposed: the partially written file must be gone.
            Assert.False(File.Exists(strFile));
        }
    }
}
