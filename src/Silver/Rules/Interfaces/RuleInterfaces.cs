namespace Silver.Rules.Interfaces
{
    // The rules engine's views of entities, configurations and caches. The classes that
    // implement them add their members as the engine comes to need them.

    public interface IRuleBusinessEntity
    {
        /// <summary>
        /// The name of the entity's configuration (the BusinessEntity node), which its rules and
        /// locks name.
        /// </summary>
        string ConfigurationName { get; }

        /// <summary>
        /// The key property's value as text; empty for a record not stored yet.
        /// </summary>
        string KeyValue { get; }

        /// <summary>
        /// Each base entity's name with its key value as text (empty when not stored yet).
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> BaseEntityKeys { get; }

        /// <summary>
        /// The named property's value as text (ValueToString); null when there is no such property.
        /// </summary>
        string GetPropertyValue(string propertyName);

        /// <summary>
        /// Sets the named property's value; false when there is no such property.
        /// </summary>
        bool SetPropertyValue(string propertyName, object value);
    }

    public interface IRuleBusinessEntityProperty
    {
    }

    public interface IRuleSilverBusinessEntity
    {
    }

    public interface IRuleSilverBusinessEntityList
    {
    }

    public interface IRuleBusinessObjects
    {
    }

    public interface IRuleBusinessControllerConfiguration
    {
    }

    public interface IRuleBusinessEntityConfiguration
    {
    }

    public interface IRuleSilverBusinessEntityListConfiguration
    {
    }

    public interface IRuleAccessControllerCache
    {
    }

    public interface IRuleSilverTranslationsCache
    {
    }

    public interface IRuleSilverSolutionConfiguration
    {
    }
}
