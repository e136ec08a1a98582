// Stand-in for the front program itself: a small in-memory front that implements the plug-in API
// for the example and the tests. It checks no permission, licence or PIN.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public class InMemoryFront : IOperationService, INotificationService, ILog
    {
        private readonly Subject<EntityChangedEventArgs<IDeliveryOrder>> _deliveryOrderChanged =
            new Subject<EntityChangedEventArgs<IDeliveryOrder>>();

        public List<DiscountType> DiscountTypes { get; set; } = new List<DiscountType>();

        public List<PaymentType> PaymentTypes { get; set; } = new List<PaymentType>();

        public List<OrderType> OrderTypes { get; set; } = new List<OrderType>();

        public List<DeliveryOrder> DeliveryOrders { get; set; } = new List<DeliveryOrder>();

        /// <summary>
        /// The plugins-menu buttons by caption, for the caller to press.
        /// </summary>
        public Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> PluginsMenu { get; } =
            new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();

        public List<string> ErrorMessages { get; } = new List<string>();

        public List<string> NotificationMessages { get; } = new List<string>();

        public bool IsShutDown { get; private set; }

        /// <summary>
        /// The ids of the orders that another user has open: no discount can be added to them.
        /// </summary>
        public List<Guid> OrdersInUse { get; } = new List<Guid>();

        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => _deliveryOrderChanged;

        /// <summary>
        /// A delivery order arrives: it is stored and published as created.
        /// </summary>
        public void AddDeliveryOrder(DeliveryOrder order)
        {
            DeliveryOrders.Add(order);
            _deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(EntityEventType.Created, order));
        }

        public void Shutdown()
        {
            IsShutDown = true;
            Console.WriteLine("[front] The plug-in asked to be shut down.");
        }

        public IReadOnlyList<IDiscountType> GetDiscountTypes()
        {
            return DiscountTypes;
        }

        public IReadOnlyList<PaymentType> GetPaymentTypes()
        {
            return PaymentTypes;
        }

        public IReadOnlyList<OrderType> GetOrderTypes()
        {
            return OrderTypes;
        }

        /// <summary>
        /// This front deletes no order, so the flag changes nothing.
        /// </summary>
        public IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted)
        {
            return DeliveryOrders;
        }

        public void AddErrorMessage(string message, string source)
        {
            ErrorMessages.Add(message);
            Console.WriteLine($"[error message] {source}: {message}");
        }

        public void AddNotificationMessage(string message, string source)
        {
            NotificationMessages.Add(message);
            Console.WriteLine($"[notification] {source}: {message}");
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback)
        {
            PluginsMenu.Add(caption, callback);
            return Disposable.Create(() => PluginsMenu.Remove(caption));
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            return new Credentials();
        }

        public void DeleteDiscount(DiscountItem discount, IDeliveryOrder order, ICredentials credentials)
        {
            var stored = DeliveryOrders.First(x => x.Id == order.Id);
            stored.AppliedDiscounts = stored.AppliedDiscounts.Where(x => x.Discount != discount).ToList();
        }

        public void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IDeliveryOrder order, ICredentials credentials)
        {
            if (OrdersInUse.Contains(order.Id))
            {
                throw new EntityAlreadyInUseException();
            }

            var stored = DeliveryOrders.First(x => x.Id == order.Id);
            var applied = new AppliedDiscountItem
            {
                Discount = new DiscountItem { DiscountType = discountType },
                DiscountSum = DiscountTypes.First(x => x.Id == discountType.Id).IsSurcharge ? -sum : sum
            };
            stored.AppliedDiscounts = stored.AppliedDiscounts.Concat(new[] { applied }).ToList();
        }

        public void Info(string message)
        {
            Console.WriteLine($"[log] INFO {message}");
        }

        public void Warn(string message)
        {
            Console.WriteLine($"[log] WARN {message}");
        }

        public void Error(string message)
        {
            Console.WriteLine($"[log] ERROR {message}");
        }

        public void Error(string message, Exception exception)
        {
            Console.WriteLine($"[log] ERROR {message}\n{exception}");
        }

        private class Credentials : ICredentials
        {
        }
    }
}
