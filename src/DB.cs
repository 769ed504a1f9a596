/*
 * Loads a string table once and looks labels up in the selected language, which defaults to
 * "english".
 */
using System.Xml;

namespace AutorunApp
{
    class DB
    {
        private XmlDocument m_Doc;
        private string m_strLanguage = "english";

        public DB(string strFilename)
        {
            m_Doc = new XmlDocument();
            m_Doc.Load(strFilename);
        }

        ~DB()
        {
            
        }

        public void SetLanguage(string strLanguage)
        {
            m_strLanguage = strLanguage;
        }

        public string GetLocalized(string strLabel)
        {
            string resultat = "*missing*";            
            // Each label is an element under /Strings with one attribute per language; for example
            // "Quit" in "english" queries /Strings/Quit/@english, and any miss yields "*missing*".
            XmlNode node = m_Doc.SelectSingleNode("/Strings/"+strLabel+"/@"+m_strLanguage);

            if (node != null)
                resultat = node.Value;
            else
                resultat = "*missing*";

            return resultat;
        }
    }
}
