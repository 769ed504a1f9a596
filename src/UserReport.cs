/*
 * Runs dxdiag with /x, which writes a DxDiag.xml report into the machine-wide application data
 * folder, without waiting for it to finish.
 */
using System;
using System.Diagnostics;

namespace AutorunApp
{
    class UserReport
    {
        private static void Do()
        {
            string strUserReportDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            Process p = new Process();
            ProcessStartInfo infos = p.StartInfo;
            infos.FileName = "dxdiag";
            infos.Arguments = "/x \"" + strUserReportDir + "\\DxDiag.xml\"";

            p.Start();
        }
    }
}
