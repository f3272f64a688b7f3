// Stand-in for Dynamicweb's e-commerce (Dynamicweb.Ecommerce.*), held in memory: not the real platform.
using Dynamicweb.Ecommerce.Orders;
using Dynamicweb.Ecommerce.Shops;
using System.Collections.Generic;
using System.Linq;

namespace Dynamicweb.Ecommerce
{
    public static class Services
    {
        public static OrderService Orders { get; } = new OrderService();
        public static ShopService Shops { get; } = new ShopService();
        public static OrderFieldService OrderFields { get; } = new OrderFieldService();
        public static FieldTypeService FieldType { get; } = new FieldTypeService();
    }

    public class OrderService
    {
        private readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();

        public Order GetById(string id)
        {
            return orders.GetValueOrDefault(id);
        }

        public void Save(Order order)
        {
            orders[order.Id] = order;
        }
    }

    public class ShopService
    {
        private readonly Dictionary<string, Shop> shops = new Dictionary<string, Shop>();

        public IEnumerable<Shop> GetShops()
        {
            return shops.Values.ToList();
        }

        public void Save(Shop shop)
        {
            shops[shop.Id] = shop;
        }
    }

    public class OrderFieldService
    {
        private readonly List<OrderField> fields = new List<OrderField>();

        public IEnumerable<OrderField> GetOrderFields()
        {
            return fields.ToList();
        }

        public void Save(OrderField field)
        {
            if (!fields.Contains(field))
            {
                fields.Add(field);
            }
        }
    }

    public class FieldType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class FieldTypeService
    {
        /// <summary>
        /// Only three fixed field types exist here, while Dynamicweb offers more.
        /// </summary>
        private readonly List<FieldType> fieldTypes = new List<FieldType>
        {
            new FieldType { Id = 1, Name = "Text" },
            new FieldType { Id = 2, Name = "Long text" },
            new FieldType { Id = 3, Name = "Checkbox" }
        };

        public IEnumerable<FieldType> GetFieldTypes(bool includeAll)
        {
            return fieldTypes;
        }
    }
}

namespace Dynamicweb.Ecommerce.Orders
{
    public enum OrderType
    {
        Order,
        Cart
    }

    public class Order
    {
        public string Id { get; set; }
        public string StateId { get; set; }
        public string TrackTraceUrl { get; set; }
        public string IntegrationOrderId { get; set; }
        public List<OrderFieldValue> OrderFieldValues { get; } = new List<OrderFieldValue>();
    }

    public class OrderField
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string TemplateName { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
    }

    public class OrderFieldValue
    {
        public OrderField OrderField { get; set; }
        public object Value { get; set; }
    }

    public class OrderFlow
    {
        private static readonly List<OrderFlow> flows = new List<OrderFlow>();

        public int ID { get; private set; }
        public string Name { get; set; }
        public OrderType OrderType { get; set; }

        public static IEnumerable<OrderFlow> GetOrderFlows()
        {
            return flows.ToList();
        }

        public void Save()
        {
            if (ID == 0)
            {
                ID = flows.Count + 1;
                flows.Add(this);
            }
        }
    }

    public class OrderState
    {
        private static readonly List<OrderState> states = new List<OrderState>();

        public string Id { get; private set; }
        public int OrderFlowId { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }

        public static IEnumerable<OrderState> GetAllOrderStates(int orderFlowId)
        {
            return states.Where(state => state.OrderFlowId == orderFlowId).ToList();
        }

        // Saves the state under the given id, or under a new one when the id is empty.
        public void Save(string id)
        {
            Id = string.IsNullOrEmpty(id) ? "OS" + (states.Count + 1) : id;
            if (!states.Contains(this))
            {
                states.Add(this);
            }
        }

        // Sets IsDefault of the flow's states, but the one with the given id, to the given value.
        public void UpdateDefault(int orderFlowId, bool isDefault, string exceptStateId)
        {
            foreach (var state in GetAllOrderStates(orderFlowId).Where(state => state.Id != exceptStateId))
            {
                state.IsDefault = isDefault;
            }
        }
    }
}

namespace Dynamicweb.Ecommerce.Shops
{
    public enum ShopType
    {
        Shop,
        Channel
    }

    public class Shop
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public ShopType UsageType { get; set; }
    }
}

namespace Dynamicweb.Ecommerce.Products
{
    // Only holds the namespace that the add-in names in its usings.
    public class Product { }
}

namespace Dynamicweb.Ecommerce.Notifications.Ecommerce.Order.State
{
    public class ChangedArgs : Extensibility.Notifications.NotificationArgs
    {
        public Orders.Order Order { get; set; }
    }
}
