// Stand-in for the front program's plug-in API (Resto.Front.Api): only the members that the plug-in calls.
using System;
using System.Linq;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Extensions
{
    public static class OperationServiceExtensions
    {
        public static IDiscountType GetDiscountTypeById(this IOperationService operations, Guid id)
        {
            return operations.GetDiscountTypes().FirstOrDefault(x => x.Id == id);
        }

        public static IDeliveryOrder GetDeliveryOrderById(this IOperationService operations, Guid id)
        {
            return operations.GetDeliveryOrders(true).FirstOrDefault(x => x.Id == id);
        }
    }
}
