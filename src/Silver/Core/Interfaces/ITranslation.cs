namespace Silver.Core.Interfaces
{
    /// <summary>
    /// Translates an English term into the current language.
    /// </summary>
    public interface ITranslation
    {
        string GetTranslation(string englishTerm, bool isDebugMode = false, bool showTerms = false);
    }
}
