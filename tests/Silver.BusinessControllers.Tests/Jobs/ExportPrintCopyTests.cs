/*
 * Runs the sample solution's export, print-and-mail, copy and mail-trigger jobs from start to
 * finish. Each test builds a fresh SampleSolution, may edit its in-memory configuration document,
 * and seeds a customer with one order through CustomerWithOrder. It then runs the job through a
 * controller, a PrintMethod or a CopyAction, and reads the sample or central database, or the
 * captured mail, to check the result. Mail tests start an SmtpSink first; it points the solution's
 * SMTP settings at a local server process and scans that process's output for each message.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Silver.BusinessEntities;
using Silver.BusinessControllers.Tests.Controllers;

namespace Silver.BusinessControllers.Tests.Jobs
{
    /// <summary>
    /// J10 export, J11 print and mail, J12 copy, and the mail triggers of J3/J5, on the sample
    /// solution (app/xml/Sample.xml) through the first commit's own entry points.
    /// </summary>
    [Collection(AppFolder.Collection)]
    public class ExportPrintCopyTests
    {
        /// <summary>
        /// Runs twice: with dataStorage kept on the Documents FileName property, the export is
        /// expected in the FileData column; with it removed, as a file under
        /// Upload/Sample/Document/Exports.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExportStoresTheFilledTemplateInANewDocumentAndRunsThePostMethod(bool dataStorage)
        {
            using SampleSolution sample = new SampleSolution();
            // The attribute is removed from the shared configuration document before any
            // controller is made, so the switch to file storage holds for the whole test.
            if (!dataStorage) ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//BaseEntity[@name='Documents']/Property[@name='FileName']")).RemoveAttribute("dataStorage");
            string key = CustomerWithOrder(sample);
            SilverBusinessController controller = sample.Controller("Customer");
            // DataBind loads the seeded customer by its string key, so the extended method runs on
            // it as the main entity.
            controller.DataBind(key);

            Assert.True(controller.ExecuteExtendedMethod("ExportCustomer", false), SampleSolution.Messages(controller));

            // Assert.Single proves exactly one Documents row was made; the columns come back in
            // the listed order: customer key, file name, data.
            object[] document = Assert.Single(sample.App.Rows("sample", "SELECT [CustomerID], [FileName], [FileData] FROM [Documents]"));
            Assert.Equal(key, document[0].ToString());
            string file = Path.Combine(sample.App.Directory, "Upload", "Sample", "Document", "Exports", (string)document[1]);
            // In column mode the XML is decoded from the stored bytes as UTF-8; in file mode it is
            // read from disk, and the next assert checks that the file exists only in that mode.
            string xml = dataStorage ? Encoding.UTF8.GetString((byte[])document[2]) : File.ReadAllText(file);
            Assert.Equal(!dataStorage, File.Exists(file));
            Assert.Contains("<Name>Ann</Name>", xml);
            Assert.Contains("<Order number=\"O-1\"", xml);
            // Exported is 1 only if the post method ran after the document was stored.
            Assert.Equal(1, Convert.ToInt32(sample.App.Rows("sample", "SELECT [Exported] FROM [Customers]")[0][0]));
        }

        /// <summary>
        /// With false the card is stored as HTML in FileData; with true, printToPDF is set and
        /// column storage is switched off, so a .pdf name and a file under Binaries are expected.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PrintStoresTheCardAndMailsIt(bool pdfFile)
        {
            using SampleSolution sample = new SampleSolution();
            if (pdfFile)
            {
                ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//Print[@name='CustomerCard']")).SetAttribute("printToPDF", "true");
                ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//BaseEntity[@name='Documents']/Property[@name='FileName']")).RemoveAttribute("dataStorage");
            }
            using SmtpSink smtp = new SmtpSink(sample);
            // CustomerCard seeds and binds its own customer and order, so this test needs no other
            // seeding.
            PrintMethod print = CustomerCard(sample, out HtmlGenerator generator);

            // PrintHtml has to succeed before MailAction, and both use the same generator; any
            // errors are joined into the assert message.
            Assert.True(print.PrintHtml(generator), string.Join("; ", print.Errors.Select(e => e.Message)));
            Assert.True(print.MailAction(generator), string.Join("; ", print.Errors.Select(e => e.Message)));

            object[] document = Assert.Single(sample.App.Rows("sample", "SELECT [FileName], [FileData] FROM [Documents]"));
            Assert.EndsWith(pdfFile ? ".pdf" : ".html", (string)document[0]);
            // In PDF mode the stored file is read from Upload/Sample/Document/Binaries and must
            // still hold the card's markup; otherwise the HTML comes from the FileData bytes.
            string html = pdfFile ? File.ReadAllText(Path.Combine(sample.App.Directory, "Upload", "Sample", "Document", "Binaries", (string)document[0])) : Encoding.UTF8.GetString((byte[])document[1]);
            Assert.Contains("<h1>Ann</h1>", html);
            Assert.Contains("O-1 of", html);
            // WaitFor blocks for up to 15 seconds until a whole mail containing this subject has
            // been printed by the sink.
            string mail = smtp.WaitFor("Subject: Customer card");
            Assert.Contains("To: sales@example.com", mail);
            // The sender must be the session e-mail that SignedIn adds, not the customer's own
            // address.
            Assert.Contains("From: ann@session.test", mail);
        }

        [Fact]
        public void CopyActionMakesAnOrderOfTheCustomerAndANewEmployeeGetsAUser()
        {
            using SampleSolution sample = new SampleSolution();
            ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//CopyAction[@name='NewOrder']")).InnerXml += "<PreMethods><PreMethod name=\"Block\" /></PreMethods>";
            // CustomerWithOrder already makes order O-1, so the copy below sets O-2 to tell the
            // new order apart.
            string key = CustomerWithOrder(sample);
            SilverBusinessController customers = sample.Controller("Customer");
            customers.DataBind(key);

            // As a page: bind, validate, let the user fill in the rest, execute.
            CopyAction copy = NewOrder(sample, customers);
            // Bind fills the target Order from the source customer through the action's
            // transformations, and Validate checks the result; both must pass before the remaining
            // field is set.
            Assert.True(copy.Bind() && copy.Validate(), string.Join("; ", copy.Errors.Select(e => e.Message)));
            copy.TargetEntity.Property("OrderNumber").Value = "O-2";
            copy.Execute();

            Assert.Empty(copy.Errors);
            // The new order's CustomerID equals the source customer's key, so the copy carried the
            // key across.
            Assert.Equal(key, sample.App.Rows("sample", "SELECT [CustomerID] FROM [Orders] WHERE [OrderNumber] = 'O-2'")[0][0].ToString());
            // Blocked becomes 1 only through the Block pre-method appended to the NewOrder action
            // at the start of this test.
            Assert.Equal(1, sample.App.Rows("sample", "SELECT [Blocked] FROM [Customers]")[0][0]);

            // Create provisions the user of the internal access controller's entity (Employee).
            SilverBusinessController employees = SignedIn(sample, sample.Controller("Employee"));
            IBusinessEntity employee = sample.Create(employees, ("Name", "Bob"), ("Email", "bob@example.com"));
            // The SilverUser row is looked up in the central database; its Solution comes from the
            // session that SignedIn set, and its UserControllerID must be the new employee's key
            // as text.
            object[] user = Assert.Single(sample.App.Rows("central", "SELECT [UserName], [Email], [Solution], [UserControllerID] FROM [SilverUser] WHERE [UserName] = 'Bob'"));
            Assert.Equal(new object[] { "Bob", "bob@example.com", "Sample", employee.KeyProperty.ValueToString }, user);
        }

        [Fact]
        public void TriggersMailOnCreateAndUpdate()
        {
            using SampleSolution sample = new SampleSolution();
            using SmtpSink smtp = new SmtpSink(sample);
            SilverBusinessController controller = sample.Controller("Customer");
            IBusinessEntity customer = sample.Create(controller, ("Name", "Ann"), ("Email", "ann@example.com"), ("Status", "NEW"));
            // The created mail is awaited before the update, so each trigger is shown to send its
            // own message.
            smtp.WaitFor("Subject: Customer created: Notification | Sample | Customer | Created");

            // Changing Status from NEW to ACTIVE and then calling Update is what fires the update
            // trigger.
            customer.Property("Status").Value = "ACTIVE";
            Assert.True(controller.Update(customer, true, false), SampleSolution.Messages(controller, customer));

            string mail = smtp.WaitFor("Subject: Customer changed: Notification | Sample | Customer | Updated");
            Assert.Contains("To: sales@example.com", mail);
            // No session is signed in here, and the expected sender is a different address from
            // the session e-mail that the print test expects.
            Assert.Contains("From: noreply@example.com", mail);
        }

        [Fact]
        public void AMissingTemplateOrAFailedConstraintMakesNoDocument()
        {
            using SampleSolution sample = new SampleSolution();
            // The constraint Status=ACTIVE cannot hold, because CustomerWithOrder always creates
            // customers with Status NEW.
            XmlElement export = (XmlElement)sample.ConfigurationDocument.SelectSingleNode("//Export[@name='CustomerXml']");
            export.InnerXml += "<Constraints><Constraint propertyName=\"Status\" propertyValue=\"ACTIVE\" /></Constraints>";
            SilverBusinessController controller = sample.Controller("Customer");
            // Bob with order O-2 is bound here; CustomerCard seeds another customer, Ann, so two
            // customers exist.
            controller.DataBind(CustomerWithOrder(sample, "Bob", "O-2"));
            // The card template is deleted before the print is built, so PrintHtml must fail on
            // the missing file.
            File.Delete(Path.Combine(sample.App.Directory, "Xml", "Sample", "PrintingTemplates", "CustomerCard.html"));
            PrintMethod print = CustomerCard(sample, out HtmlGenerator generator);

            Assert.False(controller.ExecuteExtendedMethod("ExportCustomer", false));
            Assert.False(print.PrintHtml(generator));

            // Each object reports exactly one error, so neither failure leaves extra messages
            // behind.
            Assert.Equal("ExtendedMethod [ExportCustomer] can not be executed", Assert.Single(controller.Errors).Message);
            Assert.Contains("CustomerCard.html] not found", Assert.Single(print.Errors).Message);
            // Neither failure writes a Documents row.
            Assert.Empty(sample.App.Rows("sample", "SELECT * FROM [Documents]"));
            // Exported stays DBNull on the first customer row, so the post method never ran.
            Assert.Equal(DBNull.Value, sample.App.Rows("sample", "SELECT [Exported] FROM [Customers]")[0][0]);
        }

        [Fact]
        public void CopyValidationReportsAnUnknownTargetPropertyAndADuplicate()
        {
            using SampleSolution sample = new SampleSolution();
            SilverBusinessController customers = sample.Controller("Customer");
            customers.DataBind(CustomerWithOrder(sample));
            // Bob also gets an order numbered O-1, so two orders now share that number.
            CustomerWithOrder(sample, "Bob");
            CopyAction copy = NewOrder(sample, customers);
            // CheckValue makes validation look for an existing Order with this OrderNumber; O-1
            // exists, so a duplicate is reported.
            copy.ExtraTransformations.Add(new Silver.Configuration.SilverCopyActionTransformation { TargetProperty = "OrderNumber", PropertyValue = "O-1", CheckValue = true });
            // Order has no Discount property, so this transformation is reported as an unknown
            // target.
            copy.ExtraTransformations.Add(new Silver.Configuration.SilverCopyActionTransformation { TargetProperty = "Discount", PropertyValue = "5" });

            Assert.True(copy.Bind());
            Assert.False(copy.Validate());
            Assert.False(copy.ValidateCheckValue());

            // Errors build up across both calls in order. Validate adds the duplicate message and
            // then two not-found messages with different prefixes. ValidateCheckValue then adds
            // the duplicate message again.
            Assert.Equal(new[] { "Entity 'Order' is already created.", "SilverCopyAction: TargetProperty Discount not found", "CopyAction: TargetProperty Discount not found", "Entity 'Order' is already created." },
                copy.Errors.Select(e => e.Message));
        }

        /// <summary>
        /// A customer (Ann unless named) with one order (O-1 unless numbered); returns the customer's key.
        /// </summary>
        private static string CustomerWithOrder(SampleSolution sample, string name = "Ann", string orderNumber = "O-1")
        {
            // The e-mail and Status NEW are the same for every customer; the export-constraint
            // test depends on that status.
            IBusinessEntity customer = sample.Create(sample.Controller("Customer"), ("Name", name), ("Email", "ann@example.com"), ("Status", "NEW"));
            // The order is linked through the raw key value, while the method returns the string
            // form that DataBind takes.
            sample.Create(sample.Controller("Order"), ("OrderNumber", orderNumber), ("CustomerID", customer.KeyProperty.Value), ("Amount", 12.5), ("OrderDate", new DateTime(2024, 1, 2)));
            return customer.KeyProperty.ValueToString;
        }

        /// <summary>
        /// The print CustomerCard of a customer with an order, as a page makes it.
        /// </summary>
        private static PrintMethod CustomerCard(SampleSolution sample, out HtmlGenerator generator)
        {
            // SignedIn runs first, so the mail sent from this print can read the session's
            // solution and e-mail.
            SilverBusinessController controller = SignedIn(sample, sample.Controller("Customer"));
            // Every call seeds another customer, so each caller gets a card for a freshly created
            // Ann with order O-1.
            controller.DataBind(CustomerWithOrder(sample));
            SilverBusinessEntity customer = controller.MainBusinessEntity;
            // The PrintMethod is built from the entity's own CustomerCard print configuration and
            // wired to the controller, entity, solution and app folder, as a page would set them.
            PrintMethod print = new PrintMethod(customer.Configuration.Prints.Single(p => p.Name == "CustomerCard"))
            {
                SilverBusinessController = controller,
                SilverBusinessEntity = customer,
                SolutionConfiguration = sample.Solution,
                ApplicationDirectory = sample.App.Directory,
                SolutionName = sample.Solution.Name
            };
            // The generator is returned through out so that PrintHtml and MailAction share one
            // instance.
            generator = new HtmlGenerator();
            return print;
        }

        private static CopyAction NewOrder(SampleSolution sample, SilverBusinessController customers)
        {
            // Single throws unless exactly one NewOrder copy action is configured; the source is
            // the bound customer's data, and the target is a fresh Order controller.
            return new CopyAction(customers.MainBusinessEntity.Configuration.CopyActions.Single(c => c.Name == "NewOrder"))
            {
                SourceEntity = customers.MainBusinessEntity.Data,
                SourceBusinessController = customers,
                TargetBusinessController = sample.Controller("Order")
            };
        }

        /// <summary>
        /// The controller with the user record's solution and e-mail in its session, as sign-in
        /// gives them.
        /// </summary>
        private static SilverBusinessController SignedIn(SampleSolution sample, SilverBusinessController controller)
        {
            // The solution name and a fixed session e-mail are added under the access controller's
            // column-name constants; print mail takes its sender from that e-mail.
            controller.SessionSecurityProperties.Add(new BusinessEntityProperty(new Silver.Configuration.BusinessEntityPropertyMapping { PropertyName = AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION }) { Value = sample.Solution.Name });
            controller.SessionSecurityProperties.Add(new BusinessEntityProperty(new Silver.Configuration.BusinessEntityPropertyMapping { PropertyName = AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL }) { Value = "ann@session.test" });
            return controller;
        }

        /// <summary>
        /// Debian's aiosmtpd (python3-aiosmtpd) on a free loopback port, set as the sample
        /// solution's SMTP port; it prints each mail it gets, which WaitFor reads.
        /// </summary>
        private sealed class SmtpSink : IDisposable
        {
            private readonly Process process;
            /// <summary>
            /// Process output arrives on event-handler threads while the test thread reads it, so
            /// every access to this buffer takes a lock on it.
            /// </summary>
            private readonly StringBuilder output = new StringBuilder();

            public SmtpSink(SampleSolution sample)
            {
                // Binding to port 0 lets the system pick a free loopback port; the probe is
                // stopped at once so the server can bind the same port.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // The absolute python3 path is used when present, otherwise python3 is looked up
                // on PATH; -l sets the listen address to that port.
                ProcessStartInfo start = new ProcessStartInfo(File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3", "-m aiosmtpd -n -l 127.0.0.1:" + port)
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                // Unbuffered Python flushes each printed line at once, so WaitFor sees mails
                // without waiting for a buffer to fill.
                start.Environment["PYTHONUNBUFFERED"] = "1";
                process = Process.Start(start);
                // Standard output and standard error go to the same buffer, so a timeout message
                // also shows any startup error.
                process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Blocks until a TCP connection succeeds, so no mail is sent before the server
                // listens.
                Until(() => Connects(port), "aiosmtpd listening on " + port);
                // Rewrites the solution configuration in place, so every later mail send goes to
                // this sink.
                sample.Solution.SmtpServerAddress = "127.0.0.1";
                sample.Solution.SmtpServerPort = port;
            }

            /// <summary>
            /// The mail (from its start to its end marker) that holds the text.
            /// </summary>
            public string WaitFor(string text)
            {
                string mail = null;
                Until(() =>
                {
                    string all;
                    lock (output) all = output.ToString();
                    // The whole buffer is searched from the start on each poll, so the earliest
                    // mail holding the text is the one returned.
                    int at = all.IndexOf(text, StringComparison.Ordinal);
                    // The end marker must come after the text; until it appears the mail is still
                    // arriving, and polling goes on.
                    int end = at < 0 ? -1 : all.IndexOf("END MESSAGE", at, StringComparison.Ordinal);
                    if (end < 0) return false;
                    // Searching backward from the match finds the start marker of the same mail;
                    // the slice ends just before the end marker.
                    int begin = all.LastIndexOf("MESSAGE FOLLOWS", at, StringComparison.Ordinal);
                    mail = all.Substring(begin, end - begin);
                    return true;
                }, "a mail with " + text);
                return mail;
            }

            public void Dispose()
            {
                // The process is killed and awaited before it is disposed; output handlers may
                // still append until it has exited.
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }

            /// <summary>
            /// The condition is tested first, then every 50 ms; polling stops with a
            /// TimeoutException after 15 seconds or as soon as the process has exited, with
            /// everything captured so far in the message.
            /// </summary>
            private void Until(Func<bool> condition, string what)
            {
                for (Stopwatch watch = Stopwatch.StartNew(); !condition(); Thread.Sleep(50))
                {
                    if (watch.Elapsed > TimeSpan.FromSeconds(15) || process.HasExited)
                    {
                        lock (output) throw new TimeoutException("No " + what + "; aiosmtpd said: " + output);
                    }
                }
            }

            /// <summary>
            /// A refused connection throws SocketException and counts as not listening yet; a
            /// successful client is closed at once by using.
            /// </summary>
            private static bool Connects(int port)
            {
                try
                {
                    using TcpClient client = new TcpClient();
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}
