using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.BusinessControllers.Tests.Controllers
{
    [Collection(AppFolder.Collection)]
    public class ControllerJobsTests
    {
        [Fact]
        public void Explore()
        {
            using SampleSolution sample = new SampleSolution();
            SilverBusinessController controller = sample.Controller("Customer");
            IBusinessEntity customer = sample.Create(controller, ("Name", "Ann"), ("Email", "ann@example.com"), ("Status", "NEW"));
            string key = customer.KeyProperty.ValueToString;
            Console.WriteLine("cerr " + SampleSolution.Messages(controller, customer)); Console.WriteLine("key " + key + " notif " + string.Join(",", customer.TriggerNotifications.Select(e => e.Message)) + " terr " + string.Join(",", customer.TriggerErrors.Select(e => e.Message)));
            SilverBusinessController c2 = sample.Controller("Customer");
            c2.DataBind(key);
            Console.WriteLine("errors " + SampleSolution.Messages(c2, c2.MainBusinessEntity.Data));
            foreach (var p in c2.MainBusinessEntity.Data.Properties) Console.WriteLine(p.Mapping.PropertyName + " = " + p.ValueToString + " / " + p.Base?.LookUpValue);
            using (var cn = new System.Data.OleDb.OleDbConnection("Data Source=|DataDirectory|central.db")) { cn.Open(); var cmd = new System.Data.OleDb.OleDbCommand("SELECT * FROM SilverBusinessEntityAction", cn); using var r = cmd.ExecuteReader(); while (r.Read()) { var sb = ""; for (int i = 0; i < r.FieldCount; i++) sb += r.GetName(i) + "=" + r.GetValue(i) + " "; Console.WriteLine("LOG " + sb); } }
            Console.WriteLine(c2.GetAvailableBusinessEntities(sample.App.Directory).OuterXml);
        }
    }
}
