/*
 * Wraps one business entity and gives subclasses typed access to its named columns through
 * Property, which looks the column up on the wrapped entity on each call, so no column values are
 * held here. Booleans are read and written as the mapping's own true and false values.
 */
using Silver.BusinessEntities;
using Silver.BusinessControllers;

namespace Silver.BusinessControllers
{
    //*****************************************************************************
    //
    // SilverCentralProxy
    //
    //*****************************************************************************
    public class SilverCentralProxy : AccessControllerFacadeConstants
    {
        protected IBusinessEntity businessEntity;

        public SilverCentralProxy(SilverBusinessEntity silverBusinessEntity) { businessEntity = silverBusinessEntity.Data; }

        public SilverCentralProxy(IBusinessEntity businessEntity) { this.businessEntity = businessEntity; }

        protected BusinessEntityProperty Property(string propertyName) { return businessEntity.Property(propertyName); }

        protected bool GetBoolean(string propertyName)
        {
            BusinessEntityProperty businessEntityProperty = Property(propertyName);
            // Only an exact match with the mapping's true value reads as true; any other value,
            // the false value included, reads as false.
            return (businessEntityProperty.ValueToString == businessEntityProperty.Mapping.Base.BooleanTrueValue);
        }

        protected void SetBoolean(string propertyName, bool value)
        {
            BusinessEntityProperty businessEntityProperty = Property(propertyName);
            businessEntityProperty.Value = value ? businessEntityProperty.Mapping.Base.BooleanTrueValue : businessEntityProperty.Mapping.Base.BooleanFalseValue;
        }
    }
}
