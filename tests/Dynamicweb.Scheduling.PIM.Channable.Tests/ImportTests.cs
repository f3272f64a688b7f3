using Dynamicweb.Core;
using Dynamicweb.DataIntegration.Integration;
using Dynamicweb.Ecommerce;
using Dynamicweb.Ecommerce.Orders;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Dynamicweb.Scheduling.PIM.Channable.Tests
{
    public class ImportTests
    {
        private static string[] Import(string taskName, params string[] settings)
        {
            Directory.CreateDirectory(SystemInformation.MapPath("/Files/" + taskName));
            // A run returning false fails the test here, while an exception from Run propagates to
            // the caller, which the failed-call test relies on.
            Assert.True(TestHost.CreateTask(taskName, new[] { "DestinationFolder=/" + taskName }.Concat(settings).ToArray()).Run());
            return ReadIds(taskName);
        }

        private static string[] ReadIds(string taskName)
        {
            return OrdersFile(taskName).Root.Elements("Order").Select(order => order.Element("Id").Value).ToArray();
        }

        private static XDocument OrdersFile(string taskName)
        {
            return XDocument.Load(SystemInformation.MapPath("/Files/" + taskName + "/ChannableOrders.xml"));
        }

        [Fact]
        public void FirstRunWritesEveryOrderPageByPage()
        {
            TestHost.StartServer(TextWriter.Null, Enumerable.Range(1, 101).Select(id => TestHost.Order(id, DateTime.UtcNow.AddMinutes(-id))).ToArray());

            var ids = Import("First", "ImportedOrdersChannel=CH1");

            // Ids run newest first across both pages, each prefixed with Channable-.
            Assert.Equal(Enumerable.Range(1, 101).Select(id => "Channable-" + id), ids);
            var flow = ChannableOrderFlowInfo.GetOrCreate();
            var order = OrdersFile("First").Root.Element("Order");
            Assert.Equal(flow.PaidStateId, (string)order.Attribute("DwStateId"));
            Assert.Equal("First", (string)order.Attribute("DwTaskName"));
            Assert.Equal("CH1", (string)order.Element("ShopId"));
            Assert.Equal("Utrecht", (string)order.Element("Data").Element("Billing").Element("City"));
            var states = OrderState.GetAllOrderStates(flow.Id);
            // The flow's states come back in this order, with Paid as the only default state.
            Assert.Equal(new[] { "Paid", "Shipped", "Canceled" }, states.Select(state => state.Name));
            Assert.Equal(new[] { "Paid" }, states.Where(state => state.IsDefault).Select(state => state.Name));
        }

        [Fact]
        public void LaterRunAddsOnlyTheNewOrdersAndStopsAtAKnownOne()
        {
            var server = TestHost.StartServer(TextWriter.Null, TestHost.Order(201, DateTime.UtcNow.AddHours(-2)), TestHost.Order(202, DateTime.UtcNow.AddHours(-1)));
            // The first run of task Later writes 201 and 202; the second run, after 203 is added,
            // still lists all three in its file.
            Import("Later");
            server.Orders.Add(TestHost.Order(203, DateTime.UtcNow));

            Assert.Equal(new[] { "Channable-203", "Channable-202", "Channable-201" }, Import("Later"));

            // Saving Channable-202 as a Dynamicweb order makes it known, so a fresh task writes
            // only the newer 203 and stops there, leaving 201 out as well.
            Services.Orders.Save(new Order { Id = "Channable-202" });
            Assert.Equal(new[] { "Channable-203" }, Import("Known"));
        }

        [Fact]
        public void RunAsksOnlyFromTheDayBeforeThePreviousRun()
        {
            TestHost.StartServer(TextWriter.Null, TestHost.Order(301, DateTime.UtcNow), TestHost.Order(302, DateTime.UtcNow.AddDays(-5)));
            Directory.CreateDirectory(SystemInformation.MapPath("/Files/Previous"));
            var task = TestHost.CreateTask("Previous", "DestinationFolder=/Previous");
            // With the previous run two days ago, the window starts three days back: 301, created
            // now, is in, and 302, five days old, is out.
            Task.GetTaskByName("Previous").PreviousRuntime = DateTime.Now.AddDays(-2);

            task.Run();

            Assert.Equal(new[] { "Channable-301" }, ReadIds("Previous"));
        }

        [Fact]
        public void FailedApiCallThrowsChannableMessageAndWritesNoFile()
        {
            TestHost.StartServer(TextWriter.Null, TestHost.Order(401, DateTime.UtcNow));

            var error = Assert.Throws<Exception>(() => Import("Unauthorized", "Token=wrong"));

            Assert.Contains("Invalid or missing bearer token", error.InnerException.Message);
            Assert.False(File.Exists(SystemInformation.MapPath("/Files/Unauthorized/ChannableOrders.xml")));
        }

        [Fact]
        public void GoodImportQueuesTheSuccessIntegrationActivity()
        {
            TestHost.StartServer(TextWriter.Null, TestHost.Order(501, DateTime.UtcNow));

            Import("Queue", "SuccessIntegrationActivity=ImportChannableOrders");

            // The queued job is named after the SuccessIntegrationActivity setting.
            Assert.Contains(JobQueue.Instance.Tasks, job => job.JobName == "ImportChannableOrders");
        }
    }
}
