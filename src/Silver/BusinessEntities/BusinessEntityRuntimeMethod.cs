using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// A configured entity method on a live entity (IBusinessEntity.Methods): its configuration
    /// and the outcome of its last pre-validation, which the controller copies onto its extended
    /// methods. As there, PreValidationResult true means the method failed pre-validation.
    /// </summary>
    public class BusinessEntityRuntimeMethod
    {
        public BusinessEntityRuntimeMethod(BusinessEntityMethod configuration)
        {
            Configuration = configuration;
        }

        public BusinessEntityMethod Configuration { get; }

        public string Name => Configuration.Name;

        public Errors Errors { get; } = new Errors();

        public bool PreValidationResult { get; set; }

        public bool GuiButtonStateHide { get; set; }

        public bool GuiButtonStateDisabled { get; set; }
    }
}
