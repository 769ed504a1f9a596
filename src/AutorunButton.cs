/*
 * Gives a WinForms button its look from an XML document. ReadXML first applies the font and the
 * normal and focus text colours shared by every button under /Autorun/UserInterface. It then reads
 * this button's own element for images, position and the image-only flag. Mouse enter and leave
 * swap the colour and image between the normal and focus states, and OnPaint draws the result.
 * Until ReadXML runs, the colours stay black and red.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

namespace AutorunApp
{
    public class AutorunButton : System.Windows.Forms.Button
    {
        /// <summary>
        /// Element name looked up under /Autorun/UserInterface; it is concatenated into XPath, so
        /// it must be a valid XML element name.
        /// </summary>
        public string m_strName;
        public Image m_kImageNormal;
        public Image m_kImageFocus;
        /// <summary>
        /// Set only when the button's ImageOnly attribute is exactly "1"; OnPaint then skips the
        /// text.
        /// </summary>
        public bool m_bImageOnly;
        public Color ColorNormal;
        public Color ColorFocus;

        public AutorunButton(string strName) : base()
        {
            // Initializations
            m_strName = strName;
            ColorNormal = Color.Black;
            ColorFocus = Color.Red;

            // Events
            this.MouseEnter += new EventHandler(button_Enter);
            this.MouseLeave += new EventHandler(button_Leave);
        }

        /// <summary>
        /// A present but malformed number makes float.Parse or int.Parse throw, and a missing image
        /// file makes Image.FromFile throw; nothing is caught here, so settings applied before the
        /// failure stay in place.
        /// </summary>
        public void ReadXML(System.Xml.XmlDocument doc)
        {
            // Global interface settings first
            if(doc.SelectSingleNode("/Autorun/UserInterface/@FontName") != null
            && doc.SelectSingleNode("/Autorun/UserInterface/@FontSize") != null)
            this.Font = new Font(doc.SelectSingleNode("/Autorun/UserInterface/@FontName").Value, 
                float.Parse(doc.SelectSingleNode("/Autorun/UserInterface/@FontSize").Value));

            if (doc.SelectSingleNode("/Autorun/UserInterface/@Color") != null)
            {
                string sInHex = doc.SelectSingleNode("/Autorun/UserInterface/@Color").Value;
                // The hex is read as a 32-bit AARRGGBB bit pattern: "FF000000" gives opaque black,
                // while a six-digit "FF0000" leaves alpha at 0, a fully transparent red.
                int argb = int.Parse(sInHex, System.Globalization.NumberStyles.HexNumber);
                ColorNormal = Color.FromArgb(argb);
            }

            if (doc.SelectSingleNode("/Autorun/UserInterface/@ColorFocus") != null)
            {
                string sInHex = doc.SelectSingleNode("/Autorun/UserInterface/@ColorFocus").Value;
                int argb = int.Parse(sInHex, System.Globalization.NumberStyles.HexNumber);
                ColorFocus = Color.FromArgb(argb);
            }

            // Specific button
            if (doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName) == null)
                this.Visible = false;

            // Images (optional)
            if (doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName + "/@ImageNormal") != null)
            {
                // Paths are relative to the current directory, which Program can change with
                // -path.
                m_kImageNormal = Image.FromFile("../Data/" + doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName + "/@ImageNormal").Value);
            }

            if (doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName + "/@ImageFocus") != null)
            {
                m_kImageFocus = Image.FromFile("../Data/" + doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName + "/@ImageFocus").Value);
            }

            // Position
            if (doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName + "/@x") != null)
                this.Left = int.Parse(doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName + "/@x").Value);

            if (doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName + "/@y") != null)
                this.Top = int.Parse(doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName + "/@y").Value);

            // ImageOnly option
            if (doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName + "/@ImageOnly") != null
                && doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName + "/@ImageOnly").Value == "1")
                m_bImageOnly = true;

            this.ForeColor = ColorNormal;
            // Sizing the button to the normal image means the focus image is later stretched to
            // these dimensions.
            if(m_kImageNormal != null)
            {
                this.Image = m_kImageNormal;
                this.Height = m_kImageNormal.Height;
                this.Width = m_kImageNormal.Width;
            }
        }

        /// <summary>
        /// Sender is this button, since the handlers are attached in its own constructor;
        /// Invalidate forces OnPaint with the new colour and image.
        /// </summary>
        private void button_Enter(object sender, EventArgs e)
        {
            AutorunButton button = (AutorunButton)sender;
            button.ForeColor = ColorFocus;
            if (button.m_kImageFocus != null)
            {
                button.Image = button.m_kImageFocus;
            }
            button.Invalidate();
        }

        /// <summary>
        /// Restores the normal colour; the image is switched back only when a normal image was
        /// configured.
        /// </summary>
        private void button_Leave(object sender, EventArgs e)
        {
            AutorunButton button = (AutorunButton)sender;
            button.ForeColor = ColorNormal;
            if (button.m_kImageNormal != null)
            {
                button.Image = button.m_kImageNormal;
            }
            button.Invalidate();
        }

        /// <summary>
        /// base.OnPaint is not called, so the standard button face is not drawn; only the image,
        /// stretched to the client area, and the centred text appear.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (this.Visible)
            {
                Graphics g = e.Graphics;
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                // Draw image
                if (this.Image != null)
                {
                    g.DrawImage(this.Image, this.ClientRectangle);
                }

                // Draw text
                if (!m_bImageOnly)
                {
                    g.DrawString(this.Text, this.Font, new SolidBrush(this.ForeColor), this.ClientRectangle, format);
                }
            }
        }
    }
}
