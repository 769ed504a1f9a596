// Stand-in for the studio's patch server that Autopatch asks for updates; it is not that server.
// Arguments: port, game, latest version, minimum version, patch file. A query for that game with a
// version older than the latest gets a download of the patch file, mandatory below the minimum.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace PatchServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            string strPrefix = "http://127.0.0.1:" + args[0] + "/";
            string strGame = args[1];
            Version kLatest = new Version(args[2]);
            Version kMinimum = new Version(args[3]);
            string strPatch = args[4];
            string strPatchPath = "/files/" + Path.GetFileName(strPatch);

            HttpListener kListener = new HttpListener();
            kListener.Prefixes.Add(strPrefix);
            kListener.Start();
            Console.WriteLine("Listening on " + strPrefix);

            while (true)
            {
                HttpListenerContext kContext = kListener.GetContext();
                Console.WriteLine(kContext.Request.HttpMethod + " " + kContext.Request.RawUrl);

                byte[] pBody;
                if (kContext.Request.Url.AbsolutePath == strPatchPath)
                {
                    pBody = File.ReadAllBytes(strPatch);
                }
                else
                {
                    string strAnswer = "<autopatch/>";
                    Version kVersion;
                    if (kContext.Request.QueryString["game"] == strGame
                     && Version.TryParse(kContext.Request.QueryString["version"], out kVersion)
                     && kVersion < kLatest)
                    {
                        strAnswer = "<autopatch><download mandatory=\"" + (kVersion < kMinimum ? "1" : "0")
                            + "\" file=\"" + strPrefix.TrimEnd('/') + strPatchPath + "\"/></autopatch>";
                    }
                    pBody = Encoding.ASCII.GetBytes(strAnswer);
                }

                kContext.Response.ContentLength64 = pBody.Length;
                kContext.Response.OutputStream.Write(pBody, 0, pBody.Length);
                kContext.Response.Close();
            }
        }
    }
}
