using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace AutorunApp
{
    public class Main : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public AutorunButton buttonPlay;
        public AutorunButton buttonReadme;
        public AutorunButton buttonGameCenter;
        public AutorunButton buttonWeb;
        public AutorunButton buttonOptions;
        public AutorunButton buttonQuit;
        public AutorunButton buttonManual;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(697, 383);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Autorun";
            this.TransparencyKey = System.Drawing.Color.Magenta;
            this.Load += new System.EventHandler(this.Main_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private Autopatch m_Autopatch;

        // XML values of current product
        private string m_strGamePrivateName;
        private string m_strGamePublicName;
        private string m_strGameCompany;

        private string m_strGameVersion;
        private string m_strGameProtection;
        private string m_strGameMaster;
        private string m_strGameComments;
        private string m_strGameDir;
        private string m_strGameExe;
        private bool m_bGameIsInstalled;

        private string m_strWebsite;
        private string m_strManual;
        private string m_strReadme;

        public Main()
        {
            // initializations
            m_bGameIsInstalled = false;

            components = new System.ComponentModel.Container();
            InitializeComponent();

            buttonPlay = new AutorunButton("ButtonPlay");
            buttonGameCenter = new AutorunButton("ButtonGameCenter");
            buttonWeb = new AutorunButton("ButtonWebsite");
            buttonOptions = new AutorunButton("ButtonOptions");
            buttonQuit = new AutorunButton("ButtonQuit");
            buttonManual = new AutorunButton("ButtonManual");
            buttonReadme = new AutorunButton("ButtonReadme");

            // Add buttons to form controls
            this.Controls.Add(buttonPlay);
            this.Controls.Add(buttonGameCenter);
            this.Controls.Add(buttonWeb);
            this.Controls.Add(buttonOptions);
            this.Controls.Add(buttonQuit);
            this.Controls.Add(buttonManual);
            this.Controls.Add(buttonReadme);

            // Buttons events
            buttonPlay.MouseClick += new System.Windows.Forms.MouseEventHandler(this.buttonPlay_Click);
            buttonGameCenter.MouseClick += new System.Windows.Forms.MouseEventHandler(this.buttonGameCenter_Click);
            buttonWeb.MouseClick += new System.Windows.Forms.MouseEventHandler(this.buttonWeb_Click);
            buttonOptions.MouseClick += new System.Windows.Forms.MouseEventHandler(this.buttonOptions_Click);
            buttonQuit.MouseClick += new System.Windows.Forms.MouseEventHandler(this.buttonQuit_Click);
            buttonManual.MouseClick += new System.Windows.Forms.MouseEventHandler(this.buttonManual_Click);
            buttonReadme.MouseClick += new System.Windows.Forms.MouseEventHandler(this.buttonReadme_Click);

            // Icon (optional)
            if(System.IO.File.Exists("..\\Data\\autorun.ico"))
                this.Icon = System.Drawing.Icon.ExtractAssociatedIcon("..\\Data\\autorun.ico");            

            // Autopatch
            m_Autopatch = new Autopatch();

            // Load XML
            LoadXML("..\\Data\\Autorun.xml");

            // QueryVersion
            m_Autopatch.QueryVersion();
        }

        private void DefineShapedForm()
        {
            Color ColorToGetRidOf = Color.FromArgb(TransparencyKey.R, TransparencyKey.G, TransparencyKey.B);
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();

            Bitmap bmp = (Bitmap)BackgroundImage;
            int w = BackgroundImage.Width;
            int h = BackgroundImage.Height;

            if (w < 0) w = 0;
            if (h < 0) h = 0;

            for (int i = 0; i < h; i++)
                for (int j = 0; j < w; j++)
                    if (bmp.GetPixel(j, i) != ColorToGetRidOf)
                    {
                        int start = j;
                        for (; j < w && bmp.GetPixel(j, i) != ColorToGetRidOf; j++)
                        { }
                        path.AddRectangle(new Rectangle(start, i, j - start, 1));
                    }

            // Applique la région
            Region = new Region(path);
        }

        private string GetGameLanguage(string strLocation, string strFile, string strXPath)
        {
            string strPath;

            // Set game language
            if (strLocation == "Application Data")
                strPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + m_strGamePrivateName;
            else if (strLocation == "My Documents")
                strPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + m_strGamePrivateName;
            else
                strPath = m_strGameDir;

            // Check config file
            XmlDocument docCheck = new XmlDocument();
            try
            {
                docCheck.Load(strPath + "\\" + strFile);
                XmlNode node = docCheck.SelectSingleNode(strXPath);
                if (node != null)
                {
                    // Get Language
                    if (node.Value != null)
                        return node.Value;
                    else
                        return node.InnerXml;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }
 
        private void LoadXML(string strFilename)
        {
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(strFilename);

                // Autorun icon (optional)
                if (doc.SelectSingleNode("/Autorun/Icon/@File") != null)
                {
                    string strIconFileName = doc.SelectSingleNode("/Autorun/Icon/@File").Value;
                    if(System.IO.File.Exists(strIconFileName))
                        this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(strIconFileName);
                }

                // Get available language
                XmlNodeList xnlLanguages = doc.SelectNodes("/Autorun/Languages/descendant::Language[attribute::Active='1']");
                if (xnlLanguages.Count == 0)
                    Close();

                // Set autorun default language
                Program.m_DB.SetLanguage(xnlLanguages.Item(0).Attributes.GetNamedItem("Language").Value);

                // Get Product information 
                m_strGameCompany = doc.SelectSingleNode("/Autorun/Product/@Company").Value;
                m_strGamePublicName = doc.SelectSingleNode("/Autorun/Product/@Public").Value;
                m_strGamePrivateName = doc.SelectSingleNode("/Autorun/Product/@Private").Value;                
                Text += " - " + m_strGamePublicName;

                // Debug 
                bool bDebug = false;
                if(doc.SelectSingleNode("/Autorun/Product/@Debug")!=null)
                        bDebug = (doc.SelectSingleNode("/Autorun/Product/@Debug").Value == "1");

                buttonGameCenter.Hide();
                if (doc.SelectSingleNode("/Autorun/Product/@GameCenter") != null
                 && doc.SelectSingleNode("/Autorun/Product/@GameCenter").Value == "1")
                    buttonGameCenter.Show();

                // Loads UI
                buttonPlay.ReadXML(doc);
                buttonManual.ReadXML(doc);
                buttonWeb.ReadXML(doc);
                buttonOptions.ReadXML(doc);
                buttonQuit.ReadXML(doc);
                buttonGameCenter.ReadXML(doc);
                buttonReadme.ReadXML(doc);

                // Defaults machine info for autopatch
                XmlNode node = null;
                m_bGameIsInstalled = false;
                Microsoft.Win32.RegistryKey regKey =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    "Software" + "\\" + m_strGameCompany + "\\" + m_strGamePrivateName);

                // Get informations from registry
                if (regKey != null)
                {
                    try
                    {
                        m_strGameExe = regKey.GetValue(@"GameExe").ToString();
                        m_strGameDir = regKey.GetValue(@"GameDir").ToString();

                        // Version
                        FileVersionInfo fileVer = FileVersionInfo.GetVersionInfo(m_strGameDir + "\\" + m_strGameExe);
                        m_strGameVersion = fileVer.FileVersion;
                        m_strGameVersion = m_strGameVersion.Replace(", ", ".");
                        m_strGameComments = fileVer.Comments;

                        // Other stuff
                        m_strGameProtection = regKey.GetValue(@"Protection").ToString();
                        m_strGameMaster = regKey.GetValue(@"Distributor").ToString();

                        // Language
                        string strLanguage = regKey.GetValue(@"Language").ToString();
                        node = doc.SelectSingleNode("/Autorun/Languages/descendant::Language[attribute::Language='" + strLanguage + "']");
                        if (node != null && node.Attributes.GetNamedItem("Active").Value == "1")
                            Program.m_DB.SetLanguage(strLanguage);

                        m_bGameIsInstalled = true;
                    }
                    catch
                    {
                        // error when getting config information from registry
                    }
                    regKey.Close();
                }

                if (!m_bGameIsInstalled)
                {
                    // Can't play
                    if(!bDebug)
                        buttonPlay.Hide();

                    // Force english
                    node = doc.SelectSingleNode("/Autorun/Languages/descendant::Language[attribute::Language='english']");
                    Program.m_DB.SetLanguage("english");
                }

                // Options are never available
                buttonOptions.Hide();
               
                // Retrieve game language from game special file
                if (m_bGameIsInstalled && doc.SelectSingleNode("/Autorun/GameLanguage") != null)
                {
                    string strLocation = doc.SelectSingleNode("/Autorun/GameLanguage/@Location").Value;
                    string strFile = doc.SelectSingleNode("/Autorun/GameLanguage/@File").Value;
                    string strXPath = doc.SelectSingleNode("/Autorun/GameLanguage/@XPath").Value; 

                    string strGameLanguage = GetGameLanguage(strLocation, strFile, strXPath);
                    if (strGameLanguage != null)
                    {
                        // Find available language for this game language
                        XmlNode nodeGL = doc.SelectSingleNode("/Autorun/Languages/descendant::Language[attribute::LanguageGame='" + strGameLanguage + "']");
                        if (nodeGL != null)
                        {
                            node = nodeGL;
                            if (node.Attributes.GetNamedItem("Active").Value == "1")
                                Program.m_DB.SetLanguage(node.Attributes.GetNamedItem("Language").Value);
                        }
                    }
                }

                // Search for Website URL
                buttonWeb.Hide();
                if (node != null 
                && doc.SelectSingleNode("/Autorun/Product/@Web").Value != "0"
                && node.Attributes.GetNamedItem("Web") != null)
                {
                    m_strWebsite = node.Attributes.GetNamedItem("Web").Value;
                    if(m_strWebsite != "" || bDebug) 
                        buttonWeb.Show();
                }

                // Search for Manual URL
                buttonManual.Hide();
                if (node != null
                 && doc.SelectSingleNode("/Autorun/Product/@Manual").Value == "1"
                 && node.Attributes.GetNamedItem("Manual") != null)
                {
                    m_strManual = node.Attributes.GetNamedItem("Manual").Value;
                    if (m_strManual != "" || bDebug)
                        buttonManual.Show();
                }

                // Search for Readme URL
                buttonReadme.Hide();
                if (node != null
                 && doc.SelectSingleNode("/Autorun/Product/@Readme").Value == "1"
                 && node.Attributes.GetNamedItem("Readme") != null)
                {
                    m_strReadme = node.Attributes.GetNamedItem("Readme").Value;
                    if (m_strReadme != "" || bDebug)
                        buttonReadme.Show();
                }

                // Send datas to autopatch
                m_Autopatch.IsInstalled = m_bGameIsInstalled;

                if (m_bGameIsInstalled)
                {
                    // Autopatch server
                    m_Autopatch.URL = doc.SelectSingleNode("/Autorun/Autopatch/@URL").Value;

                    // Default machine info
                    m_Autopatch.Game = m_strGamePrivateName;
                    m_Autopatch.Version = m_strGameVersion;
                    m_Autopatch.Protection = m_strGameProtection;
                    m_Autopatch.Master = m_strGameMaster;
                    m_Autopatch.Comments = m_strGameComments;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.ToString());
            }
        }

        private void Main_Load(object sender, EventArgs e)
        {
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
            this.TransparencyKey = Color.Magenta;

            // Background
            this.BackgroundImage = System.Drawing.Image.FromFile(@"../Data/Autorun_Fond.bmp");            
            this.Hide();
            this.Width = this.BackgroundImage.Width;
            this.Height = this.BackgroundImage.Height;
            DefineShapedForm();
            this.Show();

            // Buttons stuff
            buttonPlay.Text = Program.m_DB.GetLocalized("Play");
            buttonGameCenter.Text = Program.m_DB.GetLocalized("InternetPlay"); 
            buttonManual.Text = Program.m_DB.GetLocalized("Manual");
            buttonWeb.Text = Program.m_DB.GetLocalized("Website");
            buttonOptions.Text = Program.m_DB.GetLocalized("Options");
            buttonQuit.Text = Program.m_DB.GetLocalized("Quit");
            buttonReadme.Text = Program.m_DB.GetLocalized("Readme");

        }

        private void buttonPlay_Click(object sender, EventArgs args)
        {
            if (m_bGameIsInstalled)
            {
                // Check if update is available
                if (m_Autopatch.IsUpdated() == false)
                {
                    string strMessage;

                    // Check if window user is administrator
                    System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                    System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
                    if (principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
                        strMessage = Program.m_DB.GetLocalized("UpdateAvailable");
                    else
                        strMessage = Program.m_DB.GetLocalized("UpdateAvailable_NotAdmin");

                    System.Windows.Forms.DialogResult result;
                    result = MessageBox.Show(strMessage, m_strGamePublicName,
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question);
                    if(result == System.Windows.Forms.DialogResult.Yes)
                    {
                        m_Autopatch.DownloadAndInstall("/SP- /SILENT");
                    }
                }

                Process p = new Process();
                ProcessStartInfo infos = p.StartInfo;

                // Handle all slashes
                infos.FileName = m_strGameDir + "\\" + m_strGameExe;
                infos.FileName = infos.FileName.Replace("/", "\\");

                infos.WorkingDirectory = m_strGameDir;
                p.Start();
            
                // Exit autorun
                Close();
            }
        }

        private void buttonReadme_Click(object sender, EventArgs e)
        {
            try
            {
                Process p = new Process();
                ProcessStartInfo infos = p.StartInfo;

                // Handle all slashes
                if (m_strReadme.StartsWith("https:")
                || m_strReadme.StartsWith("http:"))
                {
                    infos.FileName = m_strReadme;
                }
                else
                {
                    infos.FileName = m_strGameDir + "\\" + m_strReadme;
                    infos.FileName = infos.FileName.Replace("/", "\\");
                }
                p.Start();
            }
            catch
            {
            }
        }
        private void buttonManual_Click(object sender, EventArgs e)
        {
            try
            {
                Process p = new Process();
                ProcessStartInfo infos = p.StartInfo;

                // Handle all slashes
                if (m_strManual.StartsWith("https:")
                || m_strManual.StartsWith("http:"))
                {
                    infos.FileName = m_strManual;
                }
                else
                {
                    infos.FileName = m_strGameDir + "\\" + m_strManual;
                    infos.FileName = infos.FileName.Replace("/", "\\");
                }
                p.Start();
            }
            catch
            {
            }
        }

        private void buttonWeb_Click(object sender, EventArgs e)
        {
            try
            {
                Process p = new Process();
                ProcessStartInfo infos = p.StartInfo;
                infos.FileName = m_strWebsite;

                p.Start();
            }
            catch
            {
            }
        }

        private void buttonOptions_Click(object sender, EventArgs e)
        {
        }

        private void buttonQuit_Click(object sender, EventArgs e)
        {
            // Exit autorun
            Close();
        }

        private void buttonGameCenter_Click(object sender, EventArgs e)
        {
            Microsoft.Win32.RegistryKey regKeyCenter =
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                "Software" + "\\" + "Cyanide" + "\\" + "GameCenter");

            // Get informations from registry
            if (regKeyCenter != null)
            {
                try
                {
                    string strGameExe = regKeyCenter.GetValue(@"GameExe").ToString();
                    string strGameDir = regKeyCenter.GetValue(@"GameDir").ToString();

                    Process p = new Process();
                    ProcessStartInfo infos = p.StartInfo;
                    infos.FileName = strGameDir + "\\" + strGameExe;
                    infos.FileName = infos.FileName.Replace("/", "\\");
                    infos.WorkingDirectory = strGameDir;

                    p.Start();

                    Close();
                }
                catch
                {
                    // nothing we can do
                }
                regKeyCenter.Close();
            }
        }

    }
}
