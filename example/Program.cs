// The host's part, short: does what Dynamicweb would do with the add-in, on the Dynamicweb stand-in.
// Usage: dotnet run --project example -- [ship:<channable id>=<tracking url>] [cancel:<channable id>] ...
using Dynamicweb.Core;
using Dynamicweb.DataIntegration.Integration;
using Dynamicweb.Ecommerce;
using Dynamicweb.Ecommerce.Notifications.Ecommerce.Order.State;
using Dynamicweb.Ecommerce.Orders;
using Dynamicweb.Ecommerce.Shops;
using Dynamicweb.Extensibility.AddIns;
using Dynamicweb.Scheduling;
using Dynamicweb.Scheduling.PIM.Channable;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Example
{
    /// <summary>
    /// Plays the host around the add-in: saves the task, builds and runs the add-in from those
    /// settings, loads the written XML into orders, then applies each command-line state change and
    /// raises its notification.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Keys the saved Task, its lookup and the add-in's ScheduledTaskName alike.
        /// </summary>
        private const string TaskName = "Channable orders";

        public static void Main(string[] args)
        {
            // What Dynamicweb holds: the task and its settings, the destination folder, a channel shop and a Data Integration job file.
            new Task { Name = TaskName, AddInSettings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "task.xml")) }.Save();
            // The settings XML must give the add-in's full type name in its addin attribute; an
            // unknown type gives null here.
            var addIn = ConfigurableAddIn.GetInstanceFromParameterXml<ChannableOrderScheduledTask>(Task.GetTaskByName(TaskName).AddInSettings);
            // Set by hand because ScheduledTaskName has no AddInParameterAttribute, so the XML
            // cannot fill it.
            addIn.ScheduledTaskName = TaskName;
            // DestinationFolder is appended to "/Files" as is, so "/Orders" would map to
            // Files/Orders under the working directory.
            Directory.CreateDirectory(SystemInformation.MapPath("/Files" + addIn.DestinationFolder));
            Services.Shops.Save(new Shop { Id = addIn.ImportedOrdersChannel, Name = "Channable channel", UsageType = ShopType.Channel });
            var jobsFolder = SystemInformation.MapPath("/Files/Files/Integration/jobs");
            Directory.CreateDirectory(jobsFolder);
            File.WriteAllText(Path.Combine(jobsFolder, addIn.SuccessIntegrationActivity + ".xml"), "<job />");

            Console.WriteLine("Settings of task '" + TaskName + "':");
            // Lists only the settings read from the XML; each must also carry AddInLabelAttribute,
            // or reading Label throws.
            foreach (var property in typeof(ChannableOrderScheduledTask).GetProperties().Where(p => p.GetCustomAttribute<AddInParameterAttribute>() != null))
            {
                Console.WriteLine("  " + property.GetCustomAttribute<AddInLabelAttribute>().Label + ": " + property.GetValue(addIn));
                // A null from GetOptions becomes an empty table, so nothing is printed for that
                // setting.
                foreach (DictionaryEntry option in addIn.GetOptions(property.GetCustomAttribute<AddInParameterAttribute>().Name) ?? new Hashtable())
                {
                    Console.WriteLine("    option " + option.Key + ": " + option.Value);
                }
            }

            Console.WriteLine("Run: " + addIn.Run());
            var file = SystemInformation.MapPath("/Files" + addIn.DestinationFolder + "/" + addIn.DestinationFile);
            Console.WriteLine(file + ":" + Environment.NewLine + File.ReadAllText(file));
            foreach (var job in JobQueue.Instance.Tasks)
            {
                Console.WriteLine("Job queue: " + job.JobName + ", log " + job.LogFilePath);
            }

            // The Data Integration job's part: the file's orders become Dynamicweb orders.
            var taskNameField = addIn.IntegrationOrderIdField;
            // Id comes from the Id child element, while the DwStateId and DwTaskName attributes
            // give null when absent.
            foreach (var element in XDocument.Load(file).Root.Elements("Order"))
            {
                var order = new Order { Id = element.Element("Id").Value, StateId = (string)element.Attribute("DwStateId") };
                // The task name goes into IntegrationOrderId when the setting names it, else into
                // the custom field with that SystemName; First throws if there is none.
                if (taskNameField == "IntegrationOrderId")
                {
                    order.IntegrationOrderId = (string)element.Attribute("DwTaskName");
                }
                else
                {
                    order.OrderFieldValues.Add(new OrderFieldValue { OrderField = Services.OrderFields.GetOrderFields().First(f => f.SystemName == taskNameField), Value = (string)element.Attribute("DwTaskName") });
                }
                Services.Orders.Save(order);
            }

            // An order put into the Shipped or Canceled state, and Dynamicweb's notification of it.
            var states = OrderState.GetAllOrderStates(OrderFlow.GetOrderFlows().First(flow => flow.Name == "Channable flow").ID);
            foreach (var arg in args)
            {
                // Both splits stop at the first separator: "ship:42=a:b" gives "ship", then "42"
                // and "a:b".
                var action = arg.Split(':', 2);
                var idAndUrl = action[1].Split('=', 2);
                // Finds only orders whose Id is "Channable-" plus the given id.
                var changed = Services.Orders.GetById("Channable-" + idAndUrl[0]);
                if (changed == null)
                {
                    Console.WriteLine(arg + ": no order Channable-" + idAndUrl[0]);
                    continue;
                }
                // Any action but "ship" picks Canceled, looked up by name in the flow named
                // "Channable flow".
                changed.StateId = states.First(state => state.Name == (action[0] == "ship" ? "Shipped" : "Canceled")).Id;
                // Without "=url" the current tracking URL is kept.
                changed.TrackTraceUrl = idAndUrl.Length > 1 ? idAndUrl[1] : changed.TrackTraceUrl;
                Console.WriteLine(arg + ": order " + changed.Id + " is put into state " + changed.StateId);
                // Raised once per argument, right after the state change.
                new ChannableOrderStateChangedObserver().OnNotify("DWN_ECOM_ORDER_STATE_CHANGED", new ChangedArgs { Order = changed });
            }
        }
    }
}
