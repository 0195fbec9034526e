/*
 * Contract for a translation store that reads translations by language, by term or all at once,
 * deletes one by guid, saves a batch or upserts one, and exposes an Errors collection.
 */
using System.Collections.Generic;
using System.Data.Common;

using Silver.Core;
using Silver.BusinessEntities;
using Silver.WebServices;
using Silver.Configuration;

namespace Silver.BusinessControllers
{
    public interface ITranslationProvider : Silver.Core.Interfaces.ITranslation
    {
        Silver.Core.Errors Errors { get; }

        List<SilverTranslation> GetAllTranslations();
        List<SilverTranslation> GetTranslations(string languageTag);
        List<SilverTranslation> GetTermTanslations(int termId);
        void Deletetranslation(string guid);
        void SaveTranslations(List<SilverTranslation> translations);
        void UpsertTranslation(SilverTranslation translation);
    }
}
