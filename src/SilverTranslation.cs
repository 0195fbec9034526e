/*
 * Data record for one translation: a term ID, source and translated text, language code, the
 * database row ID as a string, a use counter and a lookup cost in milliseconds.
 */
using System;

namespace Silver.BusinessControllers
{
    public partial class SilverTranslation
    {
        private string sourceTerm = "";
        private string translationLanguageCode = "EN";
        private string translatedTerm = "";
        private int counter = 0;
        private long cost = 0;

        /// <summary>
        /// Stays null unless set; the cache inserts a row rather than updating one when this is
        /// null.
        /// </summary>
        public string Guid { get; set; }

        public int TermID { get; set; }

        public string SourceTerm { get { return sourceTerm; } set { sourceTerm = value; } }

        public string LanguageCode { get { return translationLanguageCode; } set { translationLanguageCode = value; } }

        public string TranslatedTerm { get { return translatedTerm; } set { translatedTerm = value; } }

        public int Counter { get { return counter; } set { counter = value; } }

        public long Cost { get { return cost; } set { cost = value; } }
    }
}
