/*
 * Checks the options offered by the task's drop-down settings, and how IntegrationOrderIdField
 * defaults and creates its order field.
 */
using Dynamicweb.Core;
using Dynamicweb.Ecommerce;
using Dynamicweb.Ecommerce.Shops;
using System.IO;
using System.Linq;
using Xunit;

namespace Dynamicweb.Scheduling.PIM.Channable.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void DropDownsOfferJobFilesChannelShopsAndOrderIdFields()
        {
            Directory.CreateDirectory(SystemInformation.MapPath("/Files/Files/Integration/jobs"));
            // The file name without .xml serves as both key and label of the option.
            File.WriteAllText(SystemInformation.MapPath("/Files/Files/Integration/jobs/ImportOrders.xml"), "<job/>");
            // Only the channel-type shop should appear, keyed by id and labelled by name; the
            // ordinary shop must not.
            Services.Shops.Save(new Shop { Id = "CH1", Name = "Bol", UsageType = ShopType.Channel });
            Services.Shops.Save(new Shop { Id = "SHOP1", Name = "Web shop", UsageType = ShopType.Shop });
            var task = TestHost.CreateTask("Settings");

            Assert.Equal("ImportOrders", task.GetOptions("SuccessIntegrationActivity")["ImportOrders"]);
            var channels = task.GetOptions("ImportedOrdersChannel");
            Assert.Equal("Bol", channels["CH1"]);
            Assert.False(channels.ContainsKey("SHOP1"));
            Assert.Equal(new[] { "ChannableOrderTaskName", "IntegrationOrderId" }, task.GetOptions("IntegrationOrderIdField").Keys.Cast<string>().OrderBy(key => key));
            // Token is a free-text setting and gives no option list.
            Assert.Null(task.GetOptions("Token"));
        }

        [Fact]
        public void ChoosingTheTaskNameFieldCreatesThatOrderFieldOnce()
        {
            Assert.Equal("IntegrationOrderId", TestHost.CreateTask("Default field").IntegrationOrderIdField);
            var task = TestHost.CreateTask("Field", "IntegrationOrderIdField=ChannableOrderTaskName");

            Assert.Equal("ChannableOrderTaskName", task.IntegrationOrderIdField);
            // Reading the property twice and then finding a single field shows the field is
            // created only on the first read.
            Assert.Equal("ChannableOrderTaskName", task.IntegrationOrderIdField);
            var field = Assert.Single(Services.OrderFields.GetOrderFields(), f => f.SystemName == "ChannableOrderTaskName");
            Assert.Equal("Long text", field.TypeName);
        }
    }
}
