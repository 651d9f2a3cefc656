using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Torrimex.Toolkit.LanguageTranslation
{
    /// <summary>
    /// Language translation: the English text of a key, from the string table shipped inside the
    /// program (LanguageTranslation.xml).
    /// </summary>
    public sealed class LT
    {
        private const string ResourceName = "Torrimex.Obdatra.Applications.Entertainment.src.Services.LanguageTranslation.xml";
        private static readonly Hashtable _texts = Load();

        private LT()
        {
        }

        /// <summary>
        /// The text of the key; an unknown key is returned as it is.
        /// </summary>
        public static string Get(string key)
        {
            string text = (string)_texts[key];
            return text == null ? key : text;
        }

        private static Hashtable Load()
        {
            Hashtable texts = new Hashtable();
            XmlDocument document = new XmlDocument();
            using (Stream stream = typeof(LT).Assembly.GetManifestResourceStream(ResourceName))
            {
                document.Load(stream);
            }
            foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("String"))
                texts[element.GetAttribute("key")] = element.InnerText;
            return texts;
        }
    }
}
