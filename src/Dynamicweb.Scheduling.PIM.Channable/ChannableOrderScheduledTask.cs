/*
 * Scheduled task add-in that pulls new orders from Channable and appends them as XML elements to a
 * file under /Files. Run calls Process, which first makes sure the Channable order flow exists. It
 * then pages through the orders endpoint from one day before the previous run's date up to the
 * current UTC date. Each order gets a prefixed id; the first one already in the file or already
 * stored as an order ends paging. Every new order is serialized with the Paid state id and this
 * task's name. After a successful run an optional integration job is queued.
 */
using Dynamicweb.Content.Files;
using Dynamicweb.Core;
using Dynamicweb.DataIntegration.Integration;
using Dynamicweb.Ecommerce;
using Dynamicweb.Ecommerce.Orders;
using Dynamicweb.Ecommerce.Products;
using Dynamicweb.Ecommerce.Shops;
using Dynamicweb.Extensibility.AddIns;
using Dynamicweb.Extensibility.Editors;
using Dynamicweb.Logging;
using Dynamicweb.Scheduling.PIM.Channable.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Dynamicweb.Scheduling.PIM.Channable
{
    [AddInName("Dynamicweb.Scheduling.PIM.Channable.OrderFeed")]
    [AddInLabel("Channable orders transport")]
    [AddInDescription("Transports order from Channable to Dynamicweb")]
    [AddInIgnore(false)]
    public class ChannableOrderScheduledTask : BaseScheduledTaskAddIn, IDropDownOptions
    {
        #region implementation
        /// <summary>
        /// Prepended to every imported id so that the state-change observer can recognise these
        /// orders and strip the prefix back off; for example 12345 becomes Channable-12345.
        /// </summary>
        internal const string ChannableOrderIdPrefix = "Channable-";
        private ILogger systemLogger = LogManager.System.GetLogger("ScheduledTasks", "ChannableOrderScheduledTask");
        /// <summary>
        /// Loaded lazily by OrdersXDocument; AppendToDestinationFile uses this field directly and
        /// relies on OrdersIds having loaded it earlier in the same run.
        /// </summary>
        private XDocument ordersXmlDoc;
        private HashSet<string> ordersIds;
        private ChannableClient webClient;
        private readonly string ChannableOrderIdCustomFieldName = "Channable Order Task Name";
        private readonly string DefaultChannableOrderIdFieldSystemName = "IntegrationOrderId";
        internal static readonly string ChannableOrderIdCustomFieldSystemName = "ChannableOrderTaskName";
        private readonly int EcomFieldTypeLargeTextFieldId = 2; // e-commerce Large text field type id
        private string _integrationOrderIdField;

        [AddInLabel("Company Id"), AddInParameter("CompanyId"), AddInParameterEditor(typeof(TextParameterEditor), "inputClass=inputControl")]
        public string CompanyId { get; set; }
        [AddInLabel("Project Id"), AddInParameter("ProjectId"), AddInParameterEditor(typeof(TextParameterEditor), "inputClass=inputControl")]
        public string ProjectId { get; set; }
        [AddInLabel("Token"), AddInParameter("Token"), AddInParameterEditor(typeof(TextParameterEditor), "inputClass=inputControl")]
        public string Token { get; set; }
        [AddInLabel("Destination folder"), AddInParameter("DestinationFolder"), AddInParameterEditor(typeof(FolderSelectEditor), "")]
        public string DestinationFolder { get; set; }
        [AddInLabel("Destination file name"), AddInParameter("DestinationFile"), AddInParameterEditor(typeof(TextParameterEditor), "inputClass=inputControl")]
        public string DestinationFile { get; set; } = "ChannableOrders.xml";
        [AddInLabel("Success integration activity"), AddInParameter("SuccessIntegrationActivity"), AddInParameterEditor(typeof(DropDownParameterEditor), "")]
        public string SuccessIntegrationActivity { get; set; }
        [AddInLabel("Imported orders channel"), AddInParameter("ImportedOrdersChannel"), AddInParameterEditor(typeof(DropDownParameterEditor), "none=true;")]
        public string ImportedOrdersChannel { get; set; }
        [AddInLabel("Store this task name in the Order field")]
        [AddInParameter("IntegrationOrderIdField")]
        [AddInParameterEditor(typeof(DropDownParameterEditor), "inputClass=inputControl;none=false")]
        public string IntegrationOrderIdField
        {
            // An empty value falls back to the default IntegrationOrderId field. Choosing the
            // custom field name, in any case, makes every read of this property create that order
            // field if it does not exist yet; the stored value is returned unchanged.
            get
            {
                if (string.IsNullOrEmpty(_integrationOrderIdField))
                {
                    return DefaultChannableOrderIdFieldSystemName;
                }
                else if (_integrationOrderIdField.Equals(ChannableOrderIdCustomFieldSystemName, StringComparison.OrdinalIgnoreCase))
                {
                    CreateChannableOrderIntegrationIdField();
                }
                return _integrationOrderIdField;
            }
            set
            {
                _integrationOrderIdField = value;
            }
        }

        /// <summary>
        /// Reads the destination file once per task instance. When the file does not exist yet, an
        /// empty document with a root element is used, and it is written only when orders are
        /// appended.
        /// </summary>
        private XDocument OrdersXDocument
        {
            get
            {
                if (ordersXmlDoc == null)
                {
                    var filepath = GetDestinationFilePath();
                    if (File.Exists(filepath))
                    {
                        ordersXmlDoc = XDocument.Load(filepath);
                    }
                    else
                    {
                        ordersXmlDoc = new XDocument(new XElement("root"));
                    }
                }
                return ordersXmlDoc;
            }
        }

        /// <summary>
        /// Holds the ids of every Order element under root, each taken from its Id child. The
        /// duplicate check against new orders works only if SerializeToXml produces elements of
        /// that name and shape, and an Order element without an Id child makes this throw.
        /// </summary>
        private HashSet<string> OrdersIds
        {
            get
            {
                if (ordersIds == null)
                {
                    ordersIds = new HashSet<string>(OrdersXDocument.Root.Elements("Order").Select(order => order.Element("Id").Value));
                }
                return ordersIds;
            }
        }

        /// <summary>
        /// Built once per task instance from the parameter values present at first use.
        /// </summary>
        private ChannableClient WebClient
        {
            get
            {
                if (webClient == null)
                {
                    webClient = new ChannableClient(CompanyId, ProjectId, Token);
                }
                return webClient;
            }
        }

        private ChannableOrderFlowInfo ChannableOrderFlow { get; set; }
        
        /// <summary>
        /// Returns true only when Process finishes. A failure of the success activity is logged and
        /// does not change the result, while a failure in Process is logged and rethrown.
        /// </summary>
        public override bool Run()
        {
            var result = false;
            try
            {
                Process();
                result = true;

                var activityName = SuccessIntegrationActivity;
                if (!string.IsNullOrEmpty(activityName))
                {
                    try
                    {
                        // The activity is queued with a newly named log file, mapped under the
                        // data integration log folder.
                        string newLogFileName = Job.GetJobNewLogFile(activityName);
                        string logFolder = "/Files/System/Log/DataIntegration/";
                        string logFilePath = SystemInformation.MapPath(logFolder + newLogFileName);
                        var jobTask = new JobTask(DateTime.Now.Ticks, activityName, newLogFileName, logFilePath, false, new NameValueCollection());
                        JobQueue.Instance.AddToQueue(jobTask);
                    }
                    catch (Exception ex)
                    {
                        SystemErrorLog("Success integration activity run error. Exception message: ", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                SystemErrorLog("Scheduled task failed when processing tracking data.", ex);
                throw ex;
            }
            return result;
        }

        private void Process()
        {
            // Must run before the import, because SerializeToXml reads the paid state id from
            // ChannableOrderFlow.
            ChannableOrderFlow = ChannableOrderFlowInfo.GetOrCreate();
            ImportChannableOrders();
        }

        private void SystemErrorLog(string message, Exception ex)
        {
            systemLogger.Error(message, ex);
        }

        /// <summary>
        /// Pages with a limit of 100: for a total of 250, the requests use offsets 0, 100 and 200,
        /// and offset 300 ends the loop. Meeting an order already in the file or among stored
        /// orders sets orders to null, which ends both the page loop and the paging loop. Orders
        /// collected before it are still written. The file is saved only when at least one new
        /// order was found.
        /// </summary>
        private void ImportChannableOrders()
        {
            int offset = 0, limit = 100;
            DateTime? lastRunDate = GetLastRunDate();
            // The start date is one day before the previous run, or empty when there is no usable
            // previous run, in which case the start_date parameter is left out.
            string startChannableDate = GetChannableDateParameter(lastRunDate, true);
            string endChannableDate = GetChannableDateParameter(DateTime.Now, false);
            IEnumerable<OrderModel> orders;
            List<XElement> ordersXml = new List<XElement>();
            int ordersTotal = 0;
            do
            {
                var model = WebClient.GetOrders(offset, limit, startChannableDate, endChannableDate);
                ordersTotal = model.Total;
                orders = model.Orders;

                foreach (var order in orders)
                {
                    order.Id = GetDynamicwebOrderId(order);
                    if (IsOrderAlreadyExists(order))
                    {//We don't know in order for offset & limit parameters if changes are appeared during Task running.
                        orders = null;
                        break;
                    }

                    // Adding the id at once also catches a repeated id later in the same run.
                    OrdersIds.Add(order.Id);
                    ordersXml.Add(SerializeToXml(order));
                }
                offset += limit;
            } while (orders != null && offset < ordersTotal);

            if (ordersXml.Any())
            {
                AppendToDestinationFile(ordersXml);
            }
        }

        private XElement SerializeToXml(OrderModel order)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(OrderModel));
            XDocument xDoc = new XDocument();
            using (XmlWriter writer = xDoc.CreateWriter())
            {
                serializer.Serialize(writer, order);
            }
            var result = xDoc.Root;
            // The paid state id and this task's name travel with each order as attributes on its
            // element.
            result.SetAttributeValue("DwStateId", ChannableOrderFlow.PaidStateId);
            result.SetAttributeValue("DwTaskName", ScheduledTaskName);
            if (!string.IsNullOrWhiteSpace(ImportedOrdersChannel))
            {
                result.Add(new XElement("ShopId", ImportedOrdersChannel));
            }
            return result;
        }

        private void AppendToDestinationFile(List<XElement> ordersXml)
        {
            // New orders go before all existing elements, so the newest batch sits at the top of
            // root.
            ordersXmlDoc.Root.AddFirst(ordersXml);
            ordersXmlDoc.Save(GetDestinationFilePath());
        }

        private string GetDestinationFilePath()
        {
            // Example: folder /Integration and file ChannableOrders.xml map
            // /Files/Integration/ChannableOrders.xml to a physical path.
            return SystemInformation.MapPath("/Files" + DestinationFolder + "/" + DestinationFile);
        }

        /// <summary>
        /// Converts to UTC and formats as year-month-day, dropping the time. A start date is moved
        /// one day earlier, so a previous run on any day yields the day before it as start_date. A
        /// null date gives an empty string, which GetOrdersUrl omits.
        /// </summary>
        private string GetChannableDateParameter(DateTime? dt, bool isStartDate)
        {
            if (!dt.HasValue)
            {
                return string.Empty;
            }
            var universalTime = dt.Value.ToUniversalTime();
            if (isStartDate)
            {
                universalTime = universalTime.AddDays(-1);
            }
            return universalTime.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Null when the task is not found, has never run, or its last run was aborted; otherwise
        /// the previous run time.
        /// </summary>
        private DateTime? GetLastRunDate()
        {
            var task = Task.GetTaskByName(ScheduledTaskName);
            //If task launched for the first time there is MinDate.Date for task.
            if (task != null 
                && task.PreviousRuntime > Consts.MinDate
                && task.LastRunState != TaskLastRunState.Aborted)
            {
                return task.PreviousRuntime;
            }
            return null;
        }

        /// <summary>
        /// The file is checked first through the in-memory id set, so only ids not in it cost a
        /// lookup of the stored order by id.
        /// </summary>
        private bool IsOrderAlreadyExists(OrderModel order)
        {
            if (HasOrderInXmlFile(order.Id))
            {
                return true;
            }
            return Services.Orders.GetById(order.Id) != null;
        }

        private bool HasOrderInXmlFile(string orderId)
        {
            return OrdersIds.Contains(orderId);
        }

        private string GetDynamicwebOrderId(OrderModel order)
        {
            return ChannableOrderIdPrefix + order.Id.ToString();
        }

        /// <summary>
        /// Supplies the choices for the three dropdown parameters; any other dropdown name gets
        /// null.
        /// </summary>
        public Hashtable GetOptions(string dropdownName)
        {
            switch (dropdownName)
            {
                case "SuccessIntegrationActivity":
                    var result = new Hashtable();
                    // Each job XML file in the integration jobs folder becomes an option whose key
                    // and label are both the file name without its extension.
                    DirectoryInfo jobsDirInfo = new DirectoryInfo(SystemInformation.MapPath("/Files/" + FilesAndFolders.GetFilesFolderName() + "/Integration/jobs"));
                    FileInfo[] fileInfos = jobsDirInfo.GetFiles("*.xml");
                    for (int i = 0; i < fileInfos.Length; i++)
                    {
                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileInfos[i].Name);
                        result.Add(fileNameWithoutExtension, fileNameWithoutExtension);
                    }
                    return result;
                case "ImportedOrdersChannel":
                    var shopsList = Services.Shops.GetShops();
                    var treeList = new Hashtable();
                    foreach (var shop in shopsList)
                    {
                        // Only shops used as channels are offered, keyed by shop id.
                        if (shop.UsageType == ShopType.Channel)
                        {
                            treeList.Add(shop.Id, shop.Name);
                        }
                    }
                    return treeList;
                case "IntegrationOrderIdField":
                    return new Hashtable() { { DefaultChannableOrderIdFieldSystemName, "Integration Order Id" }, { ChannableOrderIdCustomFieldSystemName, ChannableOrderIdCustomFieldName } };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates the custom order field as a large text field only when no field with that system
        /// name exists, compared case-insensitively. Its type name comes from the field type with
        /// id 2, or else from the first field type, and can end up null.
        /// </summary>
        private void CreateChannableOrderIntegrationIdField()
        {
            if (!Services.OrderFields.GetOrderFields().Any(of => string.Equals(of.SystemName, ChannableOrderIdCustomFieldSystemName, StringComparison.OrdinalIgnoreCase)))
            {
                var field = new OrderField();
                field.Name = ChannableOrderIdCustomFieldName;
                field.SystemName = ChannableOrderIdCustomFieldSystemName;
                field.TemplateName = ChannableOrderIdCustomFieldSystemName;
                field.TypeId = EcomFieldTypeLargeTextFieldId;
                field.TypeName = Services.FieldType.GetFieldTypes(true).FirstOrDefault(ft => ft.Id == EcomFieldTypeLargeTextFieldId)?.Name ?? Services.FieldType.GetFieldTypes(true)?.FirstOrDefault()?.Name;
                Services.OrderFields.Save(field);
            }
        }

        #endregion
    }
}
