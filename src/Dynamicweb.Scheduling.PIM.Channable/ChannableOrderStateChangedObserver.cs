/*
 * Listens for order state changes and reports them back to Channable. Moving an imported order
 * into the Canceled state of the Channable flow sends a cancel, and moving it into Shipped sends a
 * shipment with its track-and-trace URL. An order counts only when its id carries the import
 * prefix and an import scheduled task can be found from the order. That task's parameters supply
 * the company, project and token, which are copied into this subscriber before the client is
 * created. Request failures are logged rather than thrown.
 */
using Dynamicweb.Ecommerce.Notifications.Ecommerce.Order.State;
using Dynamicweb.Ecommerce.Orders;
using Dynamicweb.Extensibility.AddIns;
using Dynamicweb.Extensibility.Notifications;
using Dynamicweb.Logging;
using Dynamicweb.Scheduling.PIM.Channable.Models;
using System;
using System.Linq;

namespace Dynamicweb.Scheduling.PIM.Channable
{
    [Subscribe("DWN_ECOM_ORDER_STATE_CHANGED")]
    public class ChannableOrderStateChangedObserver : NotificationSubscriber
    {
        private ILogger systemLogger = LogManager.System.GetLogger("NotificationSubscriber", "ChannableOrderStateChangedObserver");
        private ChannableClient webClient;

        public override void OnNotify(string notification, NotificationArgs args)
        {
            // Other argument types and orders without a state are ignored. IsChannableOrder also
            // loads the credentials, so it must run before either request.
            if (args is ChangedArgs changedArgs)
            {
                var order = changedArgs.Order;
                if (!string.IsNullOrEmpty(order.StateId)
                    && IsChannableOrder(order))
                {
                    // Resolved on each matching notification, which may create the flow and its
                    // states.
                    var channableFlow = ChannableOrderFlowInfo.GetOrCreate();
                    if (order.StateId == channableFlow.CanceledStateId)
                    {
                        SendCancelRequest(order);
                    }
                    else if (order.StateId == channableFlow.ShippedStateId)
                    {
                        SendShipRequest(order);
                    }
                }
            }
        }

        /// <summary>
        /// Created on first use with the credentials present at that moment, and kept for later
        /// notifications handled by this instance.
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
        public string CompanyId { get; private set; }
        public string ProjectId { get; private set; }
        public string Token { get; private set; }

        /// <summary>
        /// Errors are logged with the local order id and swallowed, so nothing is thrown back to
        /// the notification sender.
        /// </summary>
        private void SendShipRequest(Order order)
        {
            try
            {
                var channableOrderId = GetChannableOrderId(order);
                WebClient.Ship(channableOrderId, order.TrackTraceUrl);
            }
            catch (Exception ex)
            {
                systemLogger.Error("Can't ship order " + order.Id + ".", ex);
            }
        }

        private void SendCancelRequest(Order order)
        {
            try
            {
                var channableOrderId = GetChannableOrderId(order);
                WebClient.Cancel(channableOrderId);
            }
            catch (Exception ex)
            {
                systemLogger.Error("Can't cancel order " + order.Id + ".", ex);
            }
        }

        /// <summary>
        /// Strips the import prefix: Channable-12345 gives 12345, the id the service knows.
        /// </summary>
        private string GetChannableOrderId(Order order)
        {
            return order.Id.Substring(ChannableOrderScheduledTask.ChannableOrderIdPrefix.Length);
        }

        private bool IsChannableOrder(Order order)
        {
            // The checks run in this order, so the task lookup and credential loading happen only
            // for prefixed ids.
            return !string.IsNullOrEmpty(order.Id)
                && order.Id.StartsWith(ChannableOrderScheduledTask.ChannableOrderIdPrefix)
                && LoadChannableOrderTask(order);
        }

        private bool LoadChannableOrderTask(Order order)
        {
            Task task = null;

            // The task name is taken first from the order's integration order id. If that yields
            // no task, it comes from the custom order field with the task-name system name,
            // matched case-insensitively. scheduleName ends up as the last name tried, which is
            // what the log messages show.
            var scheduleName = order.IntegrationOrderId;
            if (!string.IsNullOrEmpty(scheduleName))
            {
                task = Task.GetTaskByName(scheduleName);
            }
            if (task == null)
            {
                var customFieldScheduleName = order.OrderFieldValues.FirstOrDefault(ofv => string.Equals(ofv.OrderField?.SystemName, ChannableOrderScheduledTask.ChannableOrderIdCustomFieldSystemName, StringComparison.OrdinalIgnoreCase))?.Value?.ToString();
                if (!string.IsNullOrEmpty(customFieldScheduleName))
                {
                    scheduleName = customFieldScheduleName;
                    task = Task.GetTaskByName(scheduleName);
                }
            }
            return LoadServiceParameters(task, scheduleName);

        }

        private bool LoadServiceParameters(Task task, string scheduleName)
        {
            try
            {
                if (task == null)
                {
                    systemLogger.Warn("Impossible load channable service settings. The '" + scheduleName + "' scheduled task not found.");
                    return false;
                }

                // Rebuilds the import task from its stored add-in settings so its parameters can
                // be read; a null result is reported as a task of the wrong type.
                var channableOrdersTask = ConfigurableAddIn.GetInstanceFromParameterXml<ChannableOrderScheduledTask>(task.AddInSettings);
                if (channableOrdersTask == null)
                {
                    systemLogger.Warn("Impossible load channable service settings. The '" + scheduleName + "' scheduled task has wrong type.");
                    return false;
                }

                // Each credential is checked right after it is copied. The first empty one stops
                // loading with a warning, and the values copied before it stay assigned.
                CompanyId = channableOrdersTask.CompanyId;
                if (string.IsNullOrEmpty(CompanyId))
                {
                    systemLogger.Warn("Impossible load channable service settings. The '" + scheduleName + "' scheduled task has empty CompanyId.");
                    return false;
                }
                ProjectId = channableOrdersTask.ProjectId;
                if (string.IsNullOrEmpty(ProjectId))
                {
                    systemLogger.Warn("Impossible load channable service settings. The '" + scheduleName + "' scheduled task has empty ProjectId.");
                    return false;
                }
                Token = channableOrdersTask.Token;
                if (string.IsNullOrEmpty(Token))
                {
                    systemLogger.Warn("Impossible load channable service settings. The '" + scheduleName + "' scheduled task has empty Token.");
                    return false;
                }
            }
            catch(Exception ex)
            {
                systemLogger.Error("Impossible load channable service settings from '" + scheduleName + "' scheduled task.", ex);
                return false;
            }
            return true;
        }
    }
}
