using Silver.Configuration;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// The business object of an ESE repository: the OleDB business object on the connection of
    /// its own domain settings (Configuration.Domains.ESERepository.OleDBConnectionString), which
    /// the controller also gives its base entities as their connection.
    /// </summary>
    public class SilverESERepositoryBusinessObject : SilverOleDBBusinessObject
    {
        public SilverESERepositoryBusinessObject(BusinessObjectConfiguration configuration) : base(configuration, null, null)
        {
        }

        protected override string ConnectionString(IBaseEntity baseEntity, SilverSolutionConfiguration solution)
        {
            return Configuration.Domains.ESERepository.OleDBConnectionString ?? "";
        }
    }

    /// <summary>
    /// The business object of an ESC repository: the OleDB business object on the connection of
    /// its own domain settings (Configuration.Domains.ESCRepository.OleDBConnectionString).
    /// </summary>
    public class SilverESCRepositoryBusinessObject : SilverOleDBBusinessObject
    {
        public SilverESCRepositoryBusinessObject(BusinessObjectConfiguration configuration) : base(configuration, null, null)
        {
        }

        protected override string ConnectionString(IBaseEntity baseEntity, SilverSolutionConfiguration solution)
        {
            return Configuration.Domains.ESCRepository.OleDBConnectionString ?? "";
        }
    }
}
