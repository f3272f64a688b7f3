using ChannableApi;
using Dynamicweb.Extensibility.AddIns;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dynamicweb.Scheduling.PIM.Channable.Tests
{
    internal static class TestHost
    {
        // Starts the Channable API stand-in on a free port and points the add-in at it.
        internal static ChannableApiServer StartServer(TextWriter log, params JObject[] orders)
        {
            // Port 0 lets the OS pick a free port, which is read and then released so that
            // HttpListener can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var prefix = "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            Environment.SetEnvironmentVariable("CHANNABLE_API_URL", prefix + "v1/");
            return new ChannableApiServer(prefix, new JArray(orders), "c1", "p1", "secret", log);
        }

        internal static JObject Order(int id, DateTime created)
        {
            return new JObject { ["id"] = id, ["created"] = created, ["status_shipped"] = "not_shipped", ["data"] = new JObject { ["billing"] = new JObject { ["city"] = "Utrecht" } } };
        }

        // Saves a task with these settings ("Name=Value") and creates its add-in from the parameter XML, as Dynamicweb does.
        internal static ChannableOrderScheduledTask CreateTask(string name, params string[] settings)
        {
            // Defaults come first and caller settings follow them. Split keeps only the text
            // between the first and second '=', so "Token=" gives an empty value and a setting
            // without '=' throws.
            var parameters = new[] { "CompanyId=c1", "ProjectId=p1", "Token=secret" }.Concat(settings)
                .Select(setting => new XElement("Parameter", new XAttribute("name", setting.Split('=')[0]), new XAttribute("value", setting.Split('=')[1])));
            var xml = new XElement("Parameters", new XAttribute("addin", typeof(ChannableOrderScheduledTask).FullName), parameters).ToString();
            // The task is saved so that Task.GetTaskByName and the observer can find it by name.
            new Task { Name = name, AddInSettings = xml }.Save();
            var task = ConfigurableAddIn.GetInstanceFromParameterXml<ChannableOrderScheduledTask>(xml);
            // The parameter XML carries no task name, so the name is set here by hand.
            task.ScheduledTaskName = name;
            return task;
        }
    }
}
