/*
 * Checks the string table's lookup and fallback, the main window as it appears with no game
 * registered, the Debug flag keeping Play, and how AutorunButton takes its font, colours, images
 * and position from XML. HoverButton raises the protected mouse and paint events so hover and
 * repaint can be driven directly.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using AutorunApp;
using Xunit;

namespace AutorunApp.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Subclassing gives access to the protected OnMouseEnter, OnMouseLeave and OnPaint.
        /// </summary>
        class HoverButton : AutorunButton
        {
            public HoverButton(string strName) : base(strName) { }
            public void MouseIn() { OnMouseEnter(System.EventArgs.Empty); }
            public void MouseOut() { OnMouseLeave(System.EventArgs.Empty); }
            public void Repaint(Graphics g, Rectangle kClip) { OnPaint(new PaintEventArgs(g, kClip)); }
        }

        [Fact]
        public void LocalizedLabels()
        {
            DB kDB = new DB(Path.Combine(Launcher.Root, "Data", "Strings.xml"));
            Assert.Equal("Play", kDB.GetLocalized("Play"));
            // An unknown label returns "*missing*" rather than throwing.
            Assert.Equal("*missing*", kDB.GetLocalized("NoSuchLabel"));
            kDB.SetLanguage("french");
            Assert.Equal("Quitter", kDB.GetLocalized("Quit"));
        }

        [Fact]
        public void MainWindowWithNoGameInstalled()
        {
            // No game key is registered here, since InstalledGameTests deletes its key on dispose
            // and tests do not run in parallel.
            Main kForm = Launcher.Start(Launcher.Root);

            Assert.Equal("Autorun - Example Game", kForm.Text);
            Assert.False(kForm.buttonPlay.Visible);
            Assert.False(kForm.buttonOptions.Visible);
            Assert.True(kForm.buttonWeb.Visible);
            Assert.True(kForm.buttonManual.Visible);
            Assert.True(kForm.buttonReadme.Visible);
            Assert.True(kForm.buttonGameCenter.Visible);
            Assert.Equal("Website", kForm.buttonWeb.Text);
            Assert.Equal("GameCenter", kForm.buttonGameCenter.Text);
            Assert.Equal("Quit", kForm.buttonQuit.Text);
            Assert.Equal(new Size(697, 383), kForm.BackgroundImage.Size);
            // The window's region leaves out the point (2, 2) but includes (300, 200), so its
            // shape is not a plain rectangle.
            Assert.False(kForm.Region.IsVisible(2, 2));
            Assert.True(kForm.Region.IsVisible(300, 200));

            // Quit closes the window.
            Launcher.Click(kForm.buttonQuit);
            Assert.True(kForm.IsDisposed);
        }

        [Fact]
        public void DebugKeepsPlayWithNoGameInstalled()
        {
            // A private copy of Data so the edit below leaves the shared file untouched.
            string strRoot = Launcher.CopyRoot();
            string strXml = Path.Combine(strRoot, "Data", "Autorun.xml");
            // Relies on the shipped file holding exactly Debug="0".
            File.WriteAllText(strXml, File.ReadAllText(strXml).Replace("Debug=\"0\"", "Debug=\"1\""));

            Main kForm = Launcher.Start(strRoot);
            Assert.True(kForm.buttonPlay.Visible);
            kForm.Close();
        }

        [Fact]
        public void ButtonLookFromXml()
        {
            string strRoot = Launcher.CopyRoot();
            Bitmap kRed = new Bitmap(40, 20);
            Graphics.FromImage(kRed).Clear(Color.Red);
            // A solid red 40x20 image for the normal state; the focus image is a blank one of the
            // same size.
            kRed.Save(Path.Combine(strRoot, "Data", "normal.bmp"));
            new Bitmap(40, 20).Save(Path.Combine(strRoot, "Data", "focus.bmp"));
            // The test relies on the image names being found from this directory.
            Directory.SetCurrentDirectory(Path.Combine(strRoot, "src"));
            XmlDocument kDoc = new XmlDocument();
            kDoc.LoadXml("<Autorun><UserInterface FontName='DejaVu Sans' FontSize='14' Color='FF102030' ColorFocus='80FF0000'>"
                + "<ButtonPlay x='12' y='34' ImageNormal='normal.bmp' ImageFocus='focus.bmp' ImageOnly='1'/>"
                + "<ButtonQuit/></UserInterface></Autorun>");

            HoverButton kPlay = new HoverButton("ButtonPlay");
            AutorunButton kQuit = new AutorunButton("ButtonQuit");
            // No ButtonWebsite element exists in this XML, and the button is expected to be
            // hidden.
            AutorunButton kWeb = new AutorunButton("ButtonWebsite");
            kPlay.ReadXML(kDoc);
            kQuit.ReadXML(kDoc);
            kWeb.ReadXML(kDoc);

            Assert.Equal(14f, kPlay.Font.Size);
            Assert.Equal(Color.FromArgb(unchecked((int)0xFF102030)), kPlay.ForeColor);
            // Position comes from x and y, size from the 40x20 image.
            Assert.Equal(new Rectangle(12, 34, 40, 20), kPlay.Bounds);
            Assert.True(kPlay.m_bImageOnly);
            Assert.False(kQuit.m_bImageOnly);
            Assert.Same(kPlay.m_kImageNormal, kPlay.Image);
            Assert.True(kQuit.Visible);
            // A ButtonQuit element with no attributes still makes the button visible.
            Assert.False(kWeb.Visible);

            kPlay.MouseIn();
            Assert.Equal(Color.FromArgb(unchecked((int)0x80FF0000)), kPlay.ForeColor);
            Assert.Same(kPlay.m_kImageFocus, kPlay.Image);
            kPlay.MouseOut();
            Assert.Equal(kPlay.ColorNormal, kPlay.ForeColor);
            Assert.Same(kPlay.m_kImageNormal, kPlay.Image);

            // A repaint of one corner keeps the image at the button's size.
            Bitmap kShot = new Bitmap(40, 20);
            // The pixel (30, 15) lies outside the 10x10 clip, so it is red only if the image is
            // drawn at the button's full 40x20 size.
            kPlay.Repaint(Graphics.FromImage(kShot), new Rectangle(0, 0, 10, 10));
            Assert.Equal(Color.Red.ToArgb(), kShot.GetPixel(30, 15).ToArgb());
        }
    }
}
