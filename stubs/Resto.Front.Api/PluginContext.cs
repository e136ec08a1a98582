// Stand-in for the front program's plug-in API (Resto.Front.Api): only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// The plug-in's view of the front. The front sets it before it creates the plug-in.
    /// </summary>
    public static class PluginContext
    {
        private static Action _shutdown;

        public static IOperationService Operations { get; private set; }

        public static INotificationService Notifications { get; private set; }

        public static ILog Log { get; private set; }

        public static void Initialize(IOperationService operations, INotificationService notifications, ILog log, Action shutdown)
        {
            Operations = operations;
            Notifications = notifications;
            Log = log;
            _shutdown = shutdown;
        }

        /// <summary>
        /// Asks the front to unload the plug-in.
        /// </summary>
        public static void Shutdown()
        {
            _shutdown();
        }
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IOperationService
    {
        IReadOnlyList<IDiscountType> GetDiscountTypes();

        IReadOnlyList<PaymentType> GetPaymentTypes();

        IReadOnlyList<OrderType> GetOrderTypes();

        IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted);

        void AddErrorMessage(string message, string source);

        void AddNotificationMessage(string message, string source);

        /// <summary>
        /// Adds a button to the plugins menu; disposing the result removes it.
        /// </summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback);

        ICredentials AuthenticateByPin(string pin);

        void DeleteDiscount(DiscountItem discount, IDeliveryOrder order, ICredentials credentials);

        void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IDeliveryOrder order, ICredentials credentials);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
    }

    public interface ILog
    {
        void Info(string message);

        void Warn(string message);

        void Error(string message);

        void Error(string message, Exception exception);
    }
}
