/*
 * Runs one configured export for a business entity: it evaluates visibility and constraints from
 * configuration, renders an XML template, optionally stores the result in a new record of a target
 * controller, and runs configured methods before and after. Callers must set
 * SilverBusinessController, SilverBusinessEntity, ApplicationDirectory and SolutionName before
 * calling the evaluate or export methods, because these read them directly. Problems are collected
 * in the shared Errors list rather than thrown, and Export reports success by that list being
 * empty.
 */
using System;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;
using System.Xml;
using System.IO;

namespace Silver.BusinessControllers
{
	/// <summary>
	/// Summary description for ExportMethod.
	/// </summary>
	public class ExportMethod
	{
		#region Private Fields
		private SilverExport configuration = null;
		private SilverBusinessController silverBusinessController = null;
		private SilverBusinessEntity silverBusinessEntity = null;
		private string applicationDirectory = null;
		private string solutionName = null;
    private XmlDocument settingsDocument = null;
    private BusinessEntityProperties sessionSecurityProperties = null;
		/// <summary>
		/// Collects errors from every method of the instance and is never cleared, so errors from
		/// EvaluateVisible or EvaluateConstraints also make a later Export return false.
		/// </summary>
		private Errors errors = new Errors();
		#endregion

		#region Public Constructors
		public ExportMethod(SilverExport configuration)
		{
			this.configuration = configuration;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// A configured visible flag of true is returned as is. Otherwise the basement call is
		/// tried first and the function second, and the first one that evaluates supplies a bool
		/// result. When neither evaluates, the evaluator's errors are recorded and the result stays
		/// false.
		/// </summary>
		public bool EvaluateVisible()
		{
			bool visible = configuration.visible;
      if (!visible && (configuration.visibleBasementCall != null || configuration.visibleFunction.Length > 0) )
			{
        ValueEvaluatorContext context = new ValueEvaluatorContext(this.silverBusinessEntity.Data);
        ValueEvaluator valueEvaluator = new ValueEvaluator(context, "ExportMethod: ");
				if (valueEvaluator.EvaluateBasementCall( configuration.visibleBasementCall, configuration.basementDomain, configuration.basementIdentifier) ||
            valueEvaluator.EvaluateBasementCall( configuration.visibleFunction,      configuration.basementDomain, configuration.basementIdentifier) )
        {
          visible = (bool)valueEvaluator.Value;
        }
      	else
        {
        	this.errors.AddRange(valueEvaluator.Errors);
        }
      }

			return visible;
		}

		/// <summary>
		/// Each constraint's value comes from its basement call, then from its value used as a
		/// basement call, then from its value used as a property name, and finally from the literal
		/// configured text. Only operators other than GT and LT compare this value with the
		/// property's text. Any mismatch makes the result false, but later constraints still run so
		/// that all their errors are collected. A missing property adds an error without changing
		/// the result.
		/// </summary>
		public bool EvaluateConstraints()
		{
			bool constraints = true;
			if (configuration.Constraints.Count > 0)
			{
        ValueEvaluatorContext context = new ValueEvaluatorContext(this.silverBusinessEntity.Data);
				foreach (SilverExportConstraint silverExportConstraint in configuration.Constraints)
				{
					BusinessEntityProperty constraintProperty = this.silverBusinessEntity.Data.FindBusinessEntityProperty(silverExportConstraint.PropertyName);
					if (constraintProperty != null)
					{
            ValueEvaluator valueEvaluator = new ValueEvaluator(context, "ExportMethod: ");
            string constraintValueText;
						if (valueEvaluator.EvaluateBasementCall(silverExportConstraint.PropertyValueBasementCall, silverExportConstraint.BasementDomain, silverExportConstraint.BasementDomainIdentifier) || // allows for multple values to be set
							valueEvaluator.EvaluateBasementCall(silverExportConstraint.PropertyValue, silverExportConstraint.BasementDomain, silverExportConstraint.BasementDomainIdentifier) ||
							valueEvaluator.EvaluateBusinessEntityProperty(silverExportConstraint.PropertyValue))
						{
							constraintValueText = valueEvaluator.ValueToString;
						}
						else
						{
							constraintValueText = silverExportConstraint.PropertyValue;
						}

						if (valueEvaluator.Errors.Count == 0)
						{
							switch (silverExportConstraint.Operator)
							{
								case "GT":
									break;
								case "LT":
									break;
								default:
									if (constraintProperty.ValueToString != constraintValueText) constraints = false;
									break;
							}
						}
						else
						{
							this.errors.AddRange(valueEvaluator.Errors);
						}
					}
					else 
					{
            this.errors.Add(new Error("Configured property [" + silverExportConstraint.PropertyName + "] not found (Export)"));
          }
				}
			}
			return constraints;
		}

		
		/// <summary>
		/// Steps run in a fixed order: pre methods, creation and fetch of the target instance,
		/// template rendering, placing the output in a storage property or a file, copying
		/// transformed values, creating the target record, and then post methods only when no
		/// errors were collected.
		/// </summary>
		public bool Export(XmlExport xmlExport)
		{
			// PRE METHODS
			foreach (SilverCopyActionPreMethod silverCopyActionPreMethod in configuration.PreMethods)
			{
				silverBusinessEntity.Data.ExecuteMethod(silverCopyActionPreMethod.Name);
				// Pre-method update failures are copied into the entity's own Data.Errors, not
				// into this instance's list. They therefore leave the return value unchanged but
				// still stop the post methods from running.
				if (!silverBusinessController.Update(silverBusinessEntity.Data, true, true))
				{
					foreach (Error error in silverBusinessController.Errors)
					{
						this.silverBusinessEntity.Data.Errors.Add(error);
					}
				}
			}

			// TARGET ENTITY
			SilverBusinessEntity targetEntity = null;
			SilverBusinessController targetController = null;

			if (configuration.targetBusinessController != null)
			{
				targetController = this.silverBusinessController.BusinessControllerFactory.Create(configuration.targetBusinessController);
				if ( targetController != null )
				{ 
					// The target is looked up by its base configuration name but selected by its
					// own configuration name. If nothing matches, the controller's previous
					// selection is instantiated instead.
					SilverBusinessEntity targetEntityFound = targetController.BusinessEntities.Find(delegate(SilverBusinessEntity p) { return p.Configuration.Base.Name == configuration.targetBusinessEntity; });
					if ((targetEntityFound != null)) targetController.SelectedBusinessEntity = targetEntityFound.Configuration.Name;
					targetEntity = BusinessControllerUtils.GetNewSelectedBusinessEntityInstance(targetController);
					targetEntity.Data.Fetch("", targetController.BusinessObjects);
				}
			}

			string exportTemplateName = Path.GetFileNameWithoutExtension(configuration.template);
			// Template path is <appDir>/Xml/<solution>/ExportTemplates/<name>.xml; any extension
			// in the configured name is dropped first.
			string exportTemplateFileName = Path.Combine(
																						 this.applicationDirectory
																						 , "Xml"
																						 , this.solutionName
																						 , "ExportTemplates"
																						 , exportTemplateName + ".xml");
			XmlDocument xmlExportDocument = xmlExport.Export(exportTemplateFileName);

			string targetDefaultDirectory = "";
			if (configuration.targetBusinessEntity != null)
			{
				targetDefaultDirectory = Path.Combine(
				                                       this.applicationDirectory
				                                       , "Upload"
				                                       , this.SolutionName
				                                       , configuration.targetBusinessEntity
				                                       , "Exports");
			}

			string exportLogDirectory = Path.Combine(
																			 this.applicationDirectory
																			 , "Xml"
																			 , this.SolutionName
																			 , "ExportTemplates"
																			 , "Log");

			// For template "report.xml", entity "Order" and export "Daily", the prefix is
			// report_Order_Daily_ followed by a yyyyMMddHHmmss local timestamp, giving
			// report_Order_Daily_<timestamp>.xml and a matching .log name.
			string exportTimestampedFileNamePrefix = String.Format("{0}_{1}_{2}_{3}", Path.GetFileNameWithoutExtension(configuration.template), silverBusinessEntity.Name, configuration.name, DateTime.Now.ToString("yyyyMMddHHmmss"));
      string exportTimestampedFileName = exportTimestampedFileNamePrefix + ".xml";
 			string exportTimestampedLogFileName = exportTimestampedFileNamePrefix + ".log";

			if (configuration.targetBusinessEntity != null)
			{
				// The property named by fileUploader always receives the generated file name; its
				// mapping then decides where the XML itself goes.
				targetEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Name == configuration.fileUploader; }).Value = exportTimestampedFileName;

				string dataStoragePropertyName = targetEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Name == configuration.fileUploader; }).Mapping.DataStorage;
				// With a DataStorage mapping, the document bytes go into the target property whose
				// mapped name equals that value. Without one, the file is written under
				// <appDir>/Upload/<solution>/<target entity>/Exports, the directory is created
				// when missing, and any I/O exception becomes an error.
				if (!string.IsNullOrEmpty(dataStoragePropertyName))
				{
          // zoek op mapped tergetproperty
          BusinessEntityProperty targetProperty = targetEntity.Data.Properties.Find(delegate(BusinessEntityProperty o) { return o.Mapping.PropertyName == dataStoragePropertyName; });
					
          if (targetProperty != null) // steek export in datastorage van businessentity
					{
						MemoryStream memoryStream = new MemoryStream();
						// The document is saved into memory and stored as a byte array, not as
						// text.
						xmlExportDocument.Save(memoryStream);
						targetProperty.Value = memoryStream.ToArray();
					}
					else
					{
						Errors.Add(new Error(String.Format("Export: DataStorage property '{0}' not found", dataStoragePropertyName)));
					}
				}
				else // geen datastorage veld , steek export in filesystem
				{
					try
					{
						if (!Directory.Exists(targetDefaultDirectory))
						{
							Directory.CreateDirectory(targetDefaultDirectory);
						}
						xmlExportDocument.Save(Path.Combine(targetDefaultDirectory, exportTimestampedFileName));
					}
					catch (Exception exception)
					{
						Errors.Add(new Error("ExportXML save result: " + exception.Message));
					}
				} 
			}

			// process configured transformations
			if (targetController != null && targetEntity != null)
			{
				foreach (SilverCopyActionTransformation silverTransformation in configuration.Transformations)
				{
					BusinessEntityProperty targetProperty = targetEntity.Data.FindBusinessEntityProperty(silverTransformation.TargetProperty);
					if (targetProperty != null)
					{
						// A blank source property name means the transformation copies its literal
						// PropertyValue instead of a value from the exported entity.
						if (silverTransformation.PropertyName.Trim().Length > 0)
						{
							BusinessEntityProperty masterProperty = silverBusinessEntity.Data.FindBusinessEntityProperty(silverTransformation.PropertyName);
							if (masterProperty != null)
							{
								targetProperty.Value = masterProperty.Value;
							}
							else
							{
								Errors.Add(new Error("SourceProperty [" + silverTransformation.PropertyName + "] not found for Export [" + configuration.name + "]"));
							}
						}
						else
						{
							targetProperty.Value = silverTransformation.PropertyValue;
						}
					}
					else
					{
						Errors.Add(new Error("TargetProperty [" + silverTransformation.PropertyName + "] not found for Export [" + configuration.name + "]"));
					}
				}
			}

			// (export) save in to selected business entity
			if (targetController != null && targetEntity != null)
			{
				// Errors that the target controller reports after Create are copied into this
				// list, which blocks the post methods and makes the result false.
				targetController.Create(targetEntity.Data);
				foreach (Error error in targetController.Errors) this.Errors.Add(error);
			}

			// POST METHODS
			if (errors.Count == 0 && this.silverBusinessEntity.Data.Errors.Count == 0)
			{
				// Post methods run only when both this list and the entity's own error list are
				// empty, and their update failures go into this list.
				foreach (SilverCopyActionPostMethod silverCopyActionPostMethod in configuration.PostMethods)
				{
					silverBusinessEntity.Data.ExecuteMethod(silverCopyActionPostMethod.Name);
					if (!silverBusinessController.Update(silverBusinessEntity.Data, true, true))
					{
						errors.AddRange(silverBusinessController.Errors);
					}
				}
			}
			return errors.Count == 0;
		}
		#endregion

		#region Public Properties
		public SilverExport Configuration
		{
			get { return this.configuration; }
		}

		public SilverBusinessController SilverBusinessController
		{
			get { return this.silverBusinessController; }
			set { this.silverBusinessController = value; }
		}

		public SilverBusinessEntity SilverBusinessEntity
		{
			get { return this.silverBusinessEntity; }
			set { this.silverBusinessEntity = value; }
		}

		public string ApplicationDirectory
		{
			get { return this.applicationDirectory; }
			set { this.applicationDirectory = value; }
		}

		public string SolutionName
		{
			get { return this.solutionName; }
			set { this.solutionName = value; }
		}

    public XmlDocument SettingsDocument
    {
      get { return this.settingsDocument; }
      set { this.settingsDocument = value; }
    }

    public BusinessEntityProperties SessionSecurityProperties
    {
      get { return this.sessionSecurityProperties; }
      set { this.sessionSecurityProperties = value; }
    }
 
    public Errors Errors
		{
			get { return errors; }
		}
		#endregion

    /// <summary>
    /// Returns null when the controller has no token provider; otherwise returns the provider's
    /// token for the domain and identifier.
    /// </summary>
    private Silver.Security.SilverUserAccessToken GetUserAccessToken(string domain, string identifier)
    {
      if (silverBusinessController.UserAccessTokenProvider != null)
        return silverBusinessController.UserAccessTokenProvider.GetUserAccessToken(domain, identifier);
      else
        return null;
    }
	}
}
