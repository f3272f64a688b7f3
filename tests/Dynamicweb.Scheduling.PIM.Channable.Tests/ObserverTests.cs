using Dynamicweb.Ecommerce.Notifications.Ecommerce.Order.State;
using Dynamicweb.Ecommerce.Orders;
using System;
using System.IO;
using Xunit;

namespace Dynamicweb.Scheduling.PIM.Channable.Tests
{
    public class ObserverTests
    {
        private readonly StringWriter serverLog = new StringWriter();
        private readonly ChannableApi.ChannableApiServer server;
        private readonly ChannableOrderFlowInfo flow = ChannableOrderFlowInfo.GetOrCreate();

        public ObserverTests()
        {
            // StartServer also repoints CHANNABLE_API_URL at this server's new port.
            server = TestHost.StartServer(serverLog, TestHost.Order(601, DateTime.UtcNow), TestHost.Order(602, DateTime.UtcNow));
            TestHost.CreateTask("Observed");
        }

        // Calls the observer as Dynamicweb does when the order's state changed; returns what it logged.
        private static string Notify(Order order)
        {
            var log = new StringWriter();
            var standardError = Console.Error;
            Console.SetError(log);
            try
            {
                new ChannableOrderStateChangedObserver().OnNotify("DWN_ECOM_ORDER_STATE_CHANGED", new ChangedArgs { Order = order });
            }
            finally
            {
                // Restored in finally so that an observer that throws does not leave Console.Error
                // redirected for later tests.
                Console.SetError(standardError);
            }
            return log.ToString();
        }

        [Fact]
        public void ShippedOrderOfTheTaskIsShippedWithItsTrackingUrl()
        {
            Notify(new Order { Id = "Channable-601", StateId = flow.ShippedStateId, TrackTraceUrl = "https://track.example/601", IntegrationOrderId = "Observed" });

            // Orders[0] is 601, in the order passed to StartServer.
            Assert.Equal("shipped", (string)server.Orders[0]["status_shipped"]);
            Assert.Equal("https://track.example/601", (string)server.Orders[0]["tracking_url"]);
        }

        [Fact]
        public void CanceledOrderFoundThroughTheTaskNameFieldIsCancelled()
        {
            var order = new Order { Id = "Channable-602", StateId = flow.CanceledStateId };
            order.OrderFieldValues.Add(new OrderFieldValue { OrderField = new OrderField { SystemName = "ChannableOrderTaskName" }, Value = "Observed" });

            Notify(order);

            // Orders[1] is 602, which the cancel call marks as cancelled.
            Assert.Equal("cancelled", (string)server.Orders[1]["status_shipped"]);
        }

        [Fact]
        public void OtherOrdersStatesAndIncompleteTasksSendNothing()
        {
            // "Token=" saves an empty token value.
            TestHost.CreateTask("No token", "Token=");

            // Without the Channable- prefix in the id, nothing is sent.
            Notify(new Order { Id = "601", StateId = flow.ShippedStateId, IntegrationOrderId = "Observed" });
            // Paid is neither the shipped nor the canceled state, so nothing is sent.
            Notify(new Order { Id = "Channable-601", StateId = flow.PaidStateId, IntegrationOrderId = "Observed" });
            // An empty token stops the call and only logs a warning.
            var warning = Notify(new Order { Id = "Channable-601", StateId = flow.ShippedStateId, IntegrationOrderId = "No token" });

            Assert.Equal(string.Empty, serverLog.ToString());
            Assert.Contains("WARN", warning);
            Assert.Contains("empty Token", warning);
        }

        [Fact]
        public void OrderUnknownToChannableLogsAnErrorWithoutThrowing()
        {
            // 699 is not among the server's orders, so the server answers 404; the observer logs
            // an ERROR and Notify returns without an exception.
            var error = Notify(new Order { Id = "Channable-699", StateId = flow.ShippedStateId, IntegrationOrderId = "Observed" });

            Assert.Contains("ERROR", error);
            Assert.Contains("Can't ship order Channable-699", error);
            Assert.Contains("404", serverLog.ToString());
        }
    }
}
