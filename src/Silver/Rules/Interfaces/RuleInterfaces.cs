namespace Silver.Rules.Interfaces
{
    // The rules engine's views of entities, configurations and caches. The classes that
    // implement them add their members as the engine comes to need them.

    public interface IRuleBusinessEntity
    {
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
