/*
 * Runs a configured print action for one business entity: it renders an HTML template with
 * HtmlGenerator, stores the result through a file-uploader property on a newly created target
 * record, and can mail the same HTML. The owner sets the controller, entity, solution
 * configuration, directories and translation provider through the properties before calling
 * PrintHtml, MailAction or the Evaluate methods. PrintHtml runs pre-methods, builds the target
 * record, generates and saves the document, copies property transformations, creates the record
 * and then runs post-methods, stopping at the first stage that leaves errors. All methods share
 * one error list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net;
using System.IO;

using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core.Interfaces;

namespace Silver.BusinessControllers
{
	/// <summary>
	/// Holds the print configuration plus the context objects the owner assigns later; none of them
	/// are checked for null before use.
	/// </summary>
	public class PrintMethod
	{
		private SilverPrint configuration = null;

		private SilverBusinessController silverBusinessController = null;
		private SilverBusinessEntity silverBusinessEntity = null;

		private ITranslation translation = null;
		private SilverSolutionConfiguration solutionConfiguration = null;
		private String applicationDirectory = null;
		private String solutionName = null;

		/// <summary>
		/// One error list shared by every method of the instance and never cleared here, so an
		/// error from an earlier call also makes later error-count checks fail.
		/// </summary>
		private Core.Errors errors = new Core.Errors();

		public PrintMethod(SilverPrint configuration)
		{
			this.configuration = configuration;
		}

		/// <summary>
		/// Returns true without reading the entity when no constraints are configured; otherwise
		/// the evaluator judges the current entity data.
		/// </summary>
		public bool EvaluateConstraints()
		{
			bool ok = true;
			if (configuration.Constraints.Count > 0)
			{
				ConstraintEvaluator constraintEvaluator = new ConstraintEvaluator(configuration.Constraints);
				ok = constraintEvaluator.Evaluate(silverBusinessEntity.Data);
			}

			return ok;
		}

		public bool EvaluateVisible()
		{
			return EvaluateVisible(new ValueEvaluatorContext(silverBusinessEntity.Data));
		}

		/// <summary>
		/// A configured Visible of true wins outright; evaluation only happens when it is false and
		/// a function or basement call exists. The basement-call object is tried first and the
		/// function string only if that returns false; the first evaluator to succeed supplies a
		/// value that is cast to Boolean. Evaluator errors are copied into Errors and leave visible
		/// false.
		/// </summary>
		public bool EvaluateVisible(ValueEvaluatorContext context)
		{
			bool visible = configuration.Visible;

			if (!visible && (configuration.visibleFunction.Length > 0 || configuration.visibleBasementCall != null))
			{
				ValueEvaluator valueEvaluator = new ValueEvaluator(context);
				if (valueEvaluator.EvaluateBasementCall(configuration.visibleBasementCall, configuration.BasementDomain, configuration.BasementIdentifier) ||
				    valueEvaluator.EvaluateBasementCall(configuration.visibleFunction, configuration.BasementDomain, configuration.BasementIdentifier))
				{
					if (valueEvaluator.Errors.Count == 0)
						visible = (Boolean)valueEvaluator.Value;
					else
						Errors.AddRange(valueEvaluator.Errors);
				}
			}

			return visible;
		}
		
		/// <summary>
		/// Returns false as soon as a stage leaves errors, so a failed save means no target record
		/// is created and no post-methods run.
		/// </summary>
		public bool PrintHtml(HtmlGenerator htmlGenerator)
		{
			SilverBusinessEntity targetSilverBusinessEntity = null;
			SilverBusinessController targetSilverBusinessController = null;

			// Run PreMethods if present
			foreach (SilverCopyActionPreMethod preMethod in configuration.PreMethods)
			{
				// Each pre-method is saved straight away, but update failures go to the entity's
				// own error list rather than errors, so they do not stop the print; they do stop
				// the post-methods below, which only run while that list is empty.
				silverBusinessEntity.Data.ExecuteMethod(preMethod.Name);
				if (silverBusinessController.Update(silverBusinessEntity.Data, true, true) == false)
				{
					foreach (Core.Error error in silverBusinessController.Errors)
					{
						silverBusinessEntity.Data.Errors.Add(error);
					}
				}
			}

			// Prepare target businessEntity
			targetSilverBusinessEntity = null;
			targetSilverBusinessController = null;
			if (configuration.TargetBusinessController != null)
			{
				targetSilverBusinessController = silverBusinessController.BusinessControllerFactory.Create(configuration.TargetBusinessController);
				if (targetSilverBusinessController != null)
				{

					// The active BusinessEntity of the target controller must be selected
					SilverBusinessEntity activeBusinessEntity = targetSilverBusinessController.BusinessEntities.Find(p => p.Configuration.Base.Name == configuration.TargetBusinessEntity);

					// When no entity's base name matches TargetBusinessEntity, the controller's
					// selection is left unchanged.
					if (activeBusinessEntity != null)
						targetSilverBusinessController.SelectedBusinessEntity = activeBusinessEntity.Configuration.Name;

					targetSilverBusinessEntity = BusinessControllerUtils.GetNewSelectedBusinessEntityInstance(targetSilverBusinessController);
					targetSilverBusinessEntity.Data.Fetch("", targetSilverBusinessController.BusinessObjects, null, false, false);
					// If eg requeststate filtering defined we dont want any records, 
					// but we kinda abuse fetch method so we can copy the full properties list
				}
			}

			// The generator's rows come from the controller, as an export's do (PrepareXmlExport).
			htmlGenerator.InitialDataSourceType = "SilverBusinessEntity";
			htmlGenerator.InitialDataSourceName = silverBusinessEntity.Configuration.Name;
			htmlGenerator.OnGetDataSource += silverBusinessController.xmlExport_OnGetDataSource;
			String templateFullName = Path.Combine(this.applicationDirectory, "Xml", this.solutionName, "PrintingTemplates", configuration.Template);
			// Errors already in the list also fail this step even when generation succeeds; the
			// fallback message is only added when neither the list nor the generator holds an
			// error.
			if (htmlGenerator.Generate(templateFullName) == false || errors.Count > 0)
			{
				errors.AddRange(htmlGenerator.Errors);
				if (errors.Count == 0)
				{
					errors.Add(new Core.Error(String.Format("HTMLGenerator: Can not generate html document ({0})", configuration.Name)));
				}
				return false;
			}


			// Create binaryName
			String uploadFilePath = "";
			// Without a target entity the upload path stays empty and nothing is saved; the print
			// then only generates the HTML.
			if (configuration.TargetBusinessEntity != null)
			{
				uploadFilePath = Path.Combine(this.applicationDirectory, "Upload", this.SolutionName, configuration.TargetBusinessEntity, "Binaries");
			}
			String logFilePath = Path.Combine(this.applicationDirectory, "Xml", this.SolutionName, "ExportTemplates", "Log");

			// The name has millisecond resolution, e.g. "Invoice_20240105_143259123", so a second
			// print of the same configuration does not overwrite the file of the first.
			String defaultBinaryName = configuration.Name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff");
			String htmlBinaryName = defaultBinaryName + ".html";
			String pdfBinaryName = defaultBinaryName + ".pdf";

			// Save result
			if (configuration.TargetBusinessEntity != null)
			{
				BusinessEntityProperty fileUploader = null; // Mapping.DataStorage
				BusinessEntityProperty storage = null;     // Upload Docs property

				// find the fileUploader document
				fileUploader = targetSilverBusinessEntity?.Data.FindBusinessEntityProperty(configuration.FileUploader);
				if (fileUploader != null)
				{
					// If needed find the datastorage property
					if (fileUploader.Mapping.DataStorage.Length > 0)
					{
						storage = targetSilverBusinessEntity.Data.FindBusinessEntityProperty(fileUploader.Mapping.DataStorage);

                        if (storage == null)
                        {
							errors.Add(new Core.Error(String.Format("Print: DataStorage property '{0}' not found", fileUploader.Mapping.DataStorage)));
							// Clearing fileUploader skips the save entirely; the recorded error
							// then makes the method return false at the next check.
							fileUploader = null;
						}
					}
				}
				else
				{
					errors.Add(new Core.Error(String.Format("PrintMethod: FileUploader property [{0}] not found.", configuration.FileUploader)));
				}

				// The uploader property receives only the file name; the content goes either into
				// a separate storage property or into a file on disk.
				if (fileUploader != null)
				{
					// Set fileUploader filename value
					if (configuration.PrintToPDF)
					{
						// With PrintToPDF the stored name ends in ".pdf", but the content saved
						// below, in the storage property or in the file of that name, is always
						// HTML from SaveHtml.
						fileUploader.Value = pdfBinaryName;
					}
					else
					{
						fileUploader.Value = htmlBinaryName;
					}


					// Set fileUploader content value
					if (storage != null)
					{
						// no files
                        MemoryStream memoryStream = new MemoryStream();
						// With a storage property the whole HTML document is kept as a byte array
						// on the record, so no file is written.
						htmlGenerator.SaveHtml(memoryStream);
						storage.Value = memoryStream.ToArray();
					}
					else
					{
						// with files
						try
						{
							// The directory is created on first use; any IO failure is turned into
							// an error instead of propagating.
							if (!System.IO.Directory.Exists(uploadFilePath))
							{
								System.IO.Directory.CreateDirectory(uploadFilePath);
							}

							// Without a storage property the HTML is written to disk under the
							// name the uploader value holds.
							htmlGenerator.SaveHtml(System.IO.Path.Combine(uploadFilePath, fileUploader.ValueToString));
						}
						catch (Exception ex) {
							errors.Add(new Core.Error("Upload document save result: " + ex.Message));
						}
					}

				}
				
				// Generator errors raised while saving are collected here so the check below also
				// stops on them.
				errors.AddRange(htmlGenerator.Errors);
			}

			if ((errors.Count > 0))
				return false;


			// Copy PropertyTransformations For SelectedBusinessEntityProperties
			if (targetSilverBusinessController != null && targetSilverBusinessEntity != null)
			{
				// A non-blank PropertyName copies that source property's value; a blank one
				// assigns the constant PropertyValue instead. For example PropertyName "Number"
				// copies the printed entity's Number into the target property, while PropertyName
				// "" with PropertyValue "Printed" stores that text. Missing names add an error but
				// the loop continues, so every missing property is reported at once.
				foreach (SilverCopyActionTransformation transformation in configuration.Transformations)
				{
					BusinessEntityProperty targetProperty = targetSilverBusinessEntity.Data.FindBusinessEntityProperty(transformation.TargetProperty);
					if (targetProperty != null)
					{
						if (transformation.PropertyName.Trim().Length > 0)
						{
							BusinessEntityProperty sourceProperty = silverBusinessEntity.Data.FindBusinessEntityProperty(transformation.PropertyName);
							if (sourceProperty != null)
							{
								targetProperty.Value = sourceProperty.Value;
							}
							else
							{
								Errors.Add(new Core.Error(String.Format("PrintMethod: SourceProperty [{0}] not found for Print [{1}]", transformation.PropertyName, configuration.Name)));
							}
						}
						else
						{
							targetProperty.Value = transformation.PropertyValue;
						}
					}
					else
					{
						Errors.Add(new Core.Error(String.Format("PrintMethod: TargetProperty [{0}] not found for Print [{1}]", transformation.TargetProperty, configuration.Name)));
					}
				}
			}

			if ((errors.Count > 0))
				return false;

			// Create a new business entity with the selectedBusinessEntity controller
			if (targetSilverBusinessController != null && targetSilverBusinessEntity != null)
			{
				// The target record with its file name, stored content and transformed values is
				// persisted only here, after every earlier stage succeeded.
				targetSilverBusinessController.Create(targetSilverBusinessEntity.Data);
				errors.AddRange(targetSilverBusinessController.Errors);
			}

			if (errors.Count > 0)
			{
				return false;
			}


			// Run PostMethods if present
			if (silverBusinessEntity.Data.Errors.Count == 0)
			{
				foreach (SilverCopyActionPostMethod postMethod in configuration.PostMethods)
				{
					silverBusinessEntity.Data.ExecuteMethod(postMethod.Name);
					// Unlike pre-methods, a failed update here is added to errors and makes
					// PrintHtml return false.
					if (silverBusinessController.Update(silverBusinessEntity.Data, true, true) == false)
					{
						errors.AddRange(silverBusinessController.Errors);
					}
				}
			}

			return errors.Count == 0;
		}


		/// <summary>
		/// Does nothing and returns the current error state when no mail action is configured or no
		/// SMTP server address is set.
		/// </summary>
		public bool MailAction(HtmlGenerator htmlGenerator)
		{
			if (configuration.MailAction != null)
			{
				if (solutionConfiguration.SmtpServerAddress.Length > 0)
				{
					SilverPrintMailAction mailAction = configuration.MailAction;

					String to = "";
					String cc = "";
					String bcc = "";
					String from = "";
					String subject = "";

					ValueEvaluatorContext context = new ValueEvaluatorContext(silverBusinessEntity.Data);
					to = EvaluateMailActionAttribute(context, mailAction, mailAction.MailPrimaryRecipient, mailAction.MailPrimaryRecipientBasementCall);
					cc = EvaluateMailActionAttribute(context, mailAction, mailAction.MailCCRecipient, mailAction.MailCCRecipientBasementCall);
					bcc = EvaluateMailActionAttribute(context, mailAction, mailAction.MailBCCRecipient, mailAction.MailBCCRecipientBasementCall);
					from = EvaluateMailActionAttribute(context, mailAction, mailAction.MailSender, mailAction.MailSenderBasementCall);
					subject = EvaluateMailActionAttribute(context, mailAction, mailAction.MailSubject, mailAction.MailSubjectBasementCall);

					// Fallback to loggedin user
					if (from.Length == 0)
					{
						// The fallback passes no basement call, so only the string-based
						// evaluators can resolve the session email column.
						from = EvaluateMailActionAttribute(context, mailAction, "SilverSession." + AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL, null);
					}

					if (subject.Trim().Length == 0)
					{
						// A blank subject is built from translated parts, e.g. "Document | Shop |
						// Invoice | Created" for solution "Shop" and UiName "Invoice" when no
						// translation provider is set.
						subject = GetTranslation("Document") + " | " + this.solutionName + " | " + GetTranslation(configuration.UiName) + " | " + GetTranslation("Created");
					}

					// Sending needs a clean error list, including no failures from the attribute
					// evaluation above, and a recipient containing "@" and "."; otherwise nothing
					// is sent and no error is added, so the method can return true without
					// mailing.
					if (errors.Count == 0 && to.Contains("@") && to.Contains("."))
					{
						SmtpClient smtpClient = null;

						try
						{
							smtpClient = new SmtpClient(solutionConfiguration.SmtpServerAddress, solutionConfiguration.SmtpServerPort);

							// SSL is only switched on, never off, so the client default applies
							// when EnableSSL is false.
							if (solutionConfiguration.EnableSSL)
								smtpClient.EnableSsl = true;

							// Credentials are set only when both username and password are
							// non-empty; a non-empty domain selects the three-part
							// NetworkCredential.
							if ((solutionConfiguration.SmtpServerUsername.Length > 0 && solutionConfiguration.SmtpServerPassword.Length > 0))
							{

								if (solutionConfiguration.SmtpServerUserDomain.Length > 0)
								{
									smtpClient.Credentials = new NetworkCredential(solutionConfiguration.SmtpServerUsername, solutionConfiguration.SmtpServerPassword, solutionConfiguration.SmtpServerUserDomain);
								}
								else
								{
									smtpClient.Credentials = new NetworkCredential(solutionConfiguration.SmtpServerUsername, solutionConfiguration.SmtpServerPassword);
								}
							}
						}
						catch (Exception ex)
						{
							errors.Add(new Core.Error(String.Format("Prepare mailclient failed: {0}", ex.Message)));
						}


						try
						{
							using MailMessage mailMessage = new MailMessage(from, to);
							mailMessage.Subject = subject;

							if ((cc.Length > 0))
							{
								// MailAddressCollection.Add accepts a comma-separated list, so one
								// CC or BCC value can hold several addresses.
								mailMessage.CC.Add(cc);
							}

							if ((bcc.Length > 0))
							{
								mailMessage.Bcc.Add(bcc);
							}

							// The body is the generator's parsed document as HTML, not a file
							// saved by PrintHtml.
							mailMessage.Body = htmlGenerator.GeneratedHtmlDocument.DocumentNode.OuterHtml;
							mailMessage.IsBodyHtml = true;

							smtpClient.Send(mailMessage);
						}
						catch (Exception ex)
						{
							errors.Add(new Core.Error(String.Format("MailAction ({0}) failed: {1}", configuration.Name, ex.Message)));
						}
						// The client is disposed whether or not sending succeeded, because send
						// failures are caught above.
						smtpClient?.Dispose();

					}
				}
			}

			return (errors.Count == 0);
		}

		
		#region Accessor Properties

		/// <summary>
		/// The print configuration passed to the constructor; it has no setter and cannot be
		/// replaced.
		/// </summary>
		public SilverPrint Configuration
		{
			get
			{
				return configuration;
			}
		}
		
		/// <summary>
		/// The SilverBusinessController instance that contains the refering businessobject
		/// </summary>
		public SilverBusinessController SilverBusinessController
		{
			get
			{
				return silverBusinessController;
			}
			set
			{
				silverBusinessController = value;
			}
		}
		
		/// <summary>
		/// The SilverBusinessEntity instance that is refereing to the external action configuration
		/// </summary>
		public SilverBusinessEntity SilverBusinessEntity
		{
			get
			{
				return silverBusinessEntity;
			}
			set
			{
				silverBusinessEntity = value;
			}
		}

		/// <summary>
		/// The solution configuration that holds the mail server settings
		/// </summary>
		public SilverSolutionConfiguration SolutionConfiguration
		{
			get
			{
				return solutionConfiguration;
			}
			set
			{
				solutionConfiguration = value;
			}
		}
		
		/// <summary>
		/// Optional; when null, GetTranslation returns texts unchanged.
		/// </summary>
		public ITranslation TranslationProvider
		{
			get
			{
				return translation;
			}
			set
			{
				translation = value;
			}
		}

		/// <summary>
		/// Root for the template path, e.g. ApplicationDirectory "C:\App", SolutionName "Shop" and
		/// template "invoice.html" give "C:\App\Xml\Shop\PrintingTemplates\invoice.html", and for
		/// the Upload binaries folder.
		/// </summary>
		public String ApplicationDirectory
		{
			get
			{
				return applicationDirectory;
			}
			set
			{
				applicationDirectory = value;
			}
		}

		public String SolutionName
		{
			get
			{
				return solutionName;
			}
			set
			{
				solutionName = value;
			}
		}
		
		/// <summary>
		/// The shared error list; callers read it after a method returns false.
		/// </summary>
		public Core.Errors Errors
		{
			get 
			{
				return errors;
			}
		}

		#endregion
		#region Private Methods

		private String EvaluateMailActionAttribute(ValueEvaluatorContext context, SilverPrintMailAction mailAction, String attributeValue, BasementCallConfiguration basementCall)
		{
			ValueEvaluator valueEvaluator = new ValueEvaluator(context);

			String evaluatedValue = "";

			if (attributeValue.Trim().Length > 0)
			{
				if (valueEvaluator.EvaluateBasementCall(basementCall, mailAction.BasementDomain, mailAction.BasementDomainIdentifier) ||
				    valueEvaluator.EvaluateBasementCall(attributeValue, mailAction.BasementDomain, mailAction.BasementDomainIdentifier) ||
				    valueEvaluator.EvaluateBusinessEntityProperty(attributeValue) ||
				    valueEvaluator.EvaluateSecurityProperty(attributeValue) ||
				    valueEvaluator.EvaluateConstant(attributeValue))
				{
					if (valueEvaluator.Errors.Count == 0)
					{
						evaluatedValue = valueEvaluator.ValueToString;
					}
					else
					{
						Errors.AddRange(valueEvaluator.Errors);
					}
				}
				else
				{
					evaluatedValue = attributeValue;
				}
			}

			return evaluatedValue;
		}

		/// <summary>
		/// Both flags are passed as false to the provider; without a provider the text is returned
		/// as given.
		/// </summary>
		private String GetTranslation(String text)
		{
			if (translation != null)
				return translation.GetTranslation(text, false, false);

			return text;
		}

		#endregion
	}
}
