// Stand-in for the front program's plug-in API (Resto.Front.Api): only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType
    {
        Created
    }

    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(EntityEventType eventType, T entity)
        {
            EventType = eventType;
            Entity = entity;
        }

        public EntityEventType EventType { get; }

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed
    }

    public interface IDiscountType
    {
        Guid Id { get; }

        string Name { get; }

        bool IsActive { get; }
    }

    public class DiscountType : IDiscountType
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// True when the type raises the order total, false when it lowers it.
        /// </summary>
        public bool IsSurcharge { get; set; }
    }

    public class PaymentType
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsEnabled { get; set; }
    }

    public class OrderType
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public string OrderServiceType { get; set; }
    }

    public class PaymentItem
    {
        public PaymentType Type { get; set; }

        public decimal Sum { get; set; }
    }

    public class DiscountItem
    {
        public IDiscountType DiscountType { get; set; }
    }

    public class AppliedDiscountItem
    {
        public DiscountItem Discount { get; set; }

        /// <summary>
        /// What the discount takes off the total: negative for a surcharge.
        /// </summary>
        public decimal DiscountSum { get; set; }
    }

    public interface IDeliveryOrder
    {
        Guid Id { get; }

        int Number { get; }

        Guid DeliveryId { get; }

        string SourceId { get; }

        OrderType OrderType { get; }

        OrderStatus Status { get; }

        IReadOnlyList<PaymentItem> Payments { get; }

        IReadOnlyList<DiscountItem> Discounts { get; }

        IReadOnlyList<AppliedDiscountItem> AppliedDiscounts { get; }

        decimal ResultSum { get; }
    }

    public class DeliveryOrder : IDeliveryOrder
    {
        public Guid Id { get; set; }

        public int Number { get; set; }

        public Guid DeliveryId { get; set; }

        public string SourceId { get; set; }

        public OrderType OrderType { get; set; }

        public OrderStatus Status { get; set; }

        /// <summary>
        /// The sum of the order's goods, before discounts and surcharges.
        /// </summary>
        public decimal GoodsSum { get; set; }

        public IReadOnlyList<PaymentItem> Payments { get; set; } = new List<PaymentItem>();

        public IReadOnlyList<DiscountItem> Discounts => AppliedDiscounts.Select(x => x.Discount).ToList();

        public IReadOnlyList<AppliedDiscountItem> AppliedDiscounts { get; set; } = new List<AppliedDiscountItem>();

        public decimal ResultSum => GoodsSum - AppliedDiscounts.Sum(x => x.DiscountSum);
    }
}
