/*
 * Ensures the order flow used for imported Channable orders exists, and reports its id and the ids
 * of its Paid, Shipped and Canceled states. GetOrCreate looks the flow up by exact name and
 * creates and saves it when it is absent. It then passes the flow's current states to
 * GetOrCreateOrderFlowState once for each state name. Each call can therefore write to the
 * database, both on first use and whenever a state's default flag has drifted.
 */
using Dynamicweb.Ecommerce.Orders;
using System.Linq;

namespace Dynamicweb.Scheduling.PIM.Channable
{
    internal class ChannableOrderFlowInfo
    {
        private const string ChannableFlowName = "Channable flow";
        private const string ChannableFlowPaidStateName = "Paid";
        private const string ChannableFlowShippedStateName = "Shipped";
        private const string ChannableFlowCanceledStateName = "Canceled";

        public int Id { get; set; }
        public string PaidStateId { get; set; }
        public string ShippedStateId { get; set; }
        public string CanceledStateId { get; set; }

        internal static ChannableOrderFlowInfo GetOrCreate()
        {
            // The name match is exact and case-sensitive, so a flow renamed by hand is not found
            // and a new one is created.
            var channableFlow = OrderFlow.GetOrderFlows().FirstOrDefault(flow => ChannableFlowName.Equals(flow.Name));
            if (channableFlow == null)
            {
                channableFlow = new OrderFlow() { Name = ChannableFlowName, OrderType = OrderType.Order };
                channableFlow.Save();
            }

            var channableFlowStates = OrderState.GetAllOrderStates(channableFlow.ID);
            // Paid is the only state marked as default; Shipped and Canceled are forced to
            // non-default.
            var paidState = GetOrCreateOrderFlowState(channableFlow, channableFlowStates, ChannableFlowPaidStateName, true);
            var shippedState = GetOrCreateOrderFlowState(channableFlow, channableFlowStates, ChannableFlowShippedStateName, false);
            var canceledState = GetOrCreateOrderFlowState(channableFlow, channableFlowStates, ChannableFlowCanceledStateName, false);

            return new ChannableOrderFlowInfo() { Id = channableFlow.ID, PaidStateId = paidState.Id, ShippedStateId = shippedState.Id, CanceledStateId = canceledState.Id };
        }

        private static OrderState GetOrCreateOrderFlowState(OrderFlow orderFlow, System.Collections.Generic.IEnumerable<OrderState> channableFlowStates, string stateName, bool isDefaultState)
        {
            var orderFlowState = channableFlowStates.FirstOrDefault(state => stateName.Equals(state.Name));
            if (orderFlowState == null)
            {
                orderFlowState = new OrderState() { OrderFlowId = orderFlow.ID, Name = stateName, IsDefault = isDefaultState };
                orderFlowState.Save(string.Empty);
            }
            // An existing state whose default flag differs is corrected and saved under its own
            // id, so manual changes to the flag are undone on the next call. When the state is to
            // become the default, UpdateDefault is called for the flow before the save.
            if (orderFlowState.IsDefault != isDefaultState)
            {
                if (isDefaultState)
                {
                    orderFlowState.UpdateDefault(orderFlow.ID, false, string.Empty);
                }
                orderFlowState.IsDefault = isDefaultState;
                orderFlowState.Save(orderFlowState.Id);
            }
            return orderFlowState;
        }
    }
}
