/*
 * Declares an empty public class with only a parameterless constructor.
 */
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Configuration;
using Silver.Rules;

namespace Silver.BusinessControllers
{
    public class SilverActionBase {
        public SilverActionBase()
        {
        }
    }
}
