namespace Silver.Security.Interfaces
{
    /// <summary>
    /// Gives the session's security properties. Its member returns BusinessEntityProperties and
    /// joins with that type.
    /// </summary>
    public interface ISecurityProperties
    {
    }

    /// <summary>
    /// Gives the basement-call results kept in the session.
    /// </summary>
    public interface IPersistentBasementCallCache
    {
        List<SilverBasementCallCacheItem> GetBasementCallCacheItems();

        SilverBasementCallCacheItem GetBasementCallCacheItem(string basementCallName);
    }

    /// <summary>
    /// Marks a class that handles the exceptions of web service clients it uses.
    /// </summary>
    public interface IWebClientExceptionHandler
    {
    }

    /// <summary>
    /// A second-factor verification kept for a user.
    /// </summary>
    public interface IVerificationFactor
    {
    }
}
