/*
 * Wraps a SilverTranslationsCache, which the code here treats as a list of SilverTranslation, for
 * one language code and configuration store. Single-term lookups are delegated to the cache with
 * that language and store. Listing methods filter the cache in memory. Write methods catch
 * exceptions and add their messages to Errors instead of throwing, so callers must inspect Errors
 * to learn about failures.
 */
using Silver.Configuration;
using Silver.Core;
using Silver.Core.Interfaces;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// Translation Provider based on Session Cache
    /// </summary>
    public class TranslationProvider: ITranslationProvider, ITranslation
    {
        #region "Instance Variables"

        String languageCode = "EN";
        ConfigurationStore configStore;

        #endregion

        private SilverTranslationsCache translationsCache; 

        #region Constructor
        public TranslationProvider(SilverTranslationsCache translationsCache, string languageCode, ConfigurationStore configStore)
        {
            // The cache's GetAllTranslations is called before the cache is kept.
            translationsCache.GetAllTranslations();
            this.translationsCache = translationsCache;
            this.languageCode = languageCode;
            this.configStore = configStore;
            // Errors is created once here and collects messages from every later write call on
            // this instance.
            this.Errors = new Errors();
        }
        #endregion

        #region Interface Properties
        public Errors Errors
        {
            get;
        }

        #endregion

        #region Interface methods
        /// <summary>
        /// The language and config store come from the constructor, so a caller only supplies the
        /// term and the display flags.
        /// </summary>
        public string GetTranslation(string englishTerm, bool isDebugMode = false, bool showTerms = false)
        {
            return translationsCache.GetTranslation(englishTerm, languageCode, configStore, isDebugMode, showTerms);
        }

        #endregion
        #region Setup methods
        /// <summary>
        /// Calls GetAllTranslations on the cache again and then returns the cache object itself,
        /// not a filtered copy.
        /// </summary>
        public List<SilverTranslation> GetAllTranslations()
        {
            translationsCache.GetAllTranslations();
            return this.translationsCache;
        }

        public List<SilverTranslation> GetTranslations(string languageTag)
        {
            // Returns a new list, so changes to the result do not alter the cache; for example,
            // "EN" yields only translations whose LanguageCode equals "EN" exactly.
            return translationsCache.Where(x => x.LanguageCode == languageTag).ToList();
            
        }

        /// <summary>
        /// Returns every language's translation of a single term.
        /// </summary>
        public List<SilverTranslation> GetTermTanslations(int termId)
        {
            return translationsCache.Where(x => x.TermID == termId).ToList();
        }

        public void UpsertTranslation(SilverTranslation translation)
        {
            try
            {
                // An exception here is recorded in Errors and the method returns normally.
                translationsCache.UpsertTranslation(translation);
            }
            catch (Exception ex)
            {
                this.Errors.Add(new Error(ex.Message));
            }
        }

        public void SaveTranslations(List<SilverTranslation> translations)
        {
            try
            {
                // Each UpsertTranslation call catches its own exception, so one failing item does
                // not stop the rest; the outer catch covers failures of the loop itself, such as a
                // null list.
                foreach (SilverTranslation t in translations)
                {
                    this.UpsertTranslation(t);
                }
            }
            catch (Exception ex)
            {
                this.Errors.Add(new Error(ex.Message));
            }
        }

        public void Deletetranslation(string guid)
        {
            try
            {
                // Removes a translation by its Guid given as a string; any failure is recorded in
                // Errors.
                translationsCache.DeleteTranslation(guid);
            }
            catch (Exception ex)
            {
                this.Errors.Add(new Error(ex.Message));
            }
        }
        #endregion
    }
}
