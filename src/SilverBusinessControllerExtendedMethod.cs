/*
 * Holds the runtime state of an extended method. Assigning Configuration copies its name,
 * validation result and button state. Afterwards these values, the button flags, the URLs and the
 * errors can be read or changed independently of the configuration. AccumulatedUIMessage joins the
 * gathered errors into one message, and the list type exposes its items to data-bound controls
 * through a select method.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Silver.Configuration;
using Silver.BusinessEntities;
using Silver.Core;

namespace Silver.BusinessControllers
{
    [Serializable]
    public class BusinessControllerExtendedMethod
    {
        private string successUrl;
        private string failureUrl;
        private string buttonState = "";

        // From the configuration:
        private Silver.Configuration.BusinessControllerExtendedMethod configuration;

        private bool validationResult = false;


        // Private:
        private String name = "";

        private Errors errors = new Errors();

        public BusinessControllerExtendedMethod()
        {

        }

        /// <summary>
        /// Preset from a Configuration
        /// </summary>
        public Silver.Configuration.BusinessControllerExtendedMethod Configuration
        {
            get { return configuration; }
            // A null configuration is still stored and records an error, while name, validation
            // result and button state keep their earlier values.
            set
            {
                configuration = value;
                if (value != null)
                {
                    name = value.Name;
                    validationResult = value.ValidationResult;
                    buttonState = value.ButtonState;
                }
                else
                {
                    errors.Add(new Error("BusinessControllerExtendedMethod contains null reference"));
                }
            }
        }

        // External read only properties to be read in the Solution Page:
        public String Name
        {
            get { return name; }
        }
        public Boolean GuiButtonStateDisabled { get; set; }
        public Boolean GuiButtonStateHide { get; set; } // Default value is false

        public bool ValidationResult { get => validationResult; set => validationResult = value; }
        public string ButtonState { get => buttonState; set => buttonState = value; }
        public string AccumulatedUIMessage
        {
            // Messages are joined with newlines, so errors A and B give A\nB. The separator is
            // added only when result is non-empty, so if the first message is empty the second is
            // appended without one.
            get
            {
                String result = "";
                foreach (Error error in Errors) if (result == "") result += error.Message; else result += "\n" + error.Message;
                return result;
            }
        }

        public Errors Errors
        {
            get => errors;
        }

        public string SuccessUrl { get => successUrl; set => successUrl = value; }
        public string FailureUrl { get => failureUrl; set => failureUrl = value; }
    }

    [Serializable]
    [System.ComponentModel.DataObject(true)]
    public class BusinessControllerExtendedMethods : List<BusinessControllerExtendedMethod>
    {
        public BusinessControllerExtendedMethods()
        {

        }
        /// <summary>
        /// Marked as the default select method for data-source binding, it returns the list itself
        /// rather than a copy.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, true)]
        public List<BusinessControllerExtendedMethod> GetBusinessControllerExtendedMethods()
        {
            return this;
        }
    }
}
