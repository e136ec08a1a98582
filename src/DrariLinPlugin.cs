/*
 * Keeps the total of a newly created delivery order, or of one an operator picks from the plugins
 * menu, in line with the total an external TRN service reports for the same delivery, by applying
 * a flexible-sum discount of one of two configured discount types. The constructor checks settings
 * against the active discount, payment and order types, logs those lists, registers the menu
 * button and the order-creation subscription, and authenticates by PIN. Any failure there shuts
 * the plugin down. DeliveryOrderChanged polls the TRN order for its payments total, computes the
 * difference from ResultSum, and calls AddSum until the difference reaches zero or the rechecks
 * run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using LormeDor.Front.DrariLin.Properties;
using LormeDor.Front.DrariLin.TRNClient;
using LormeDor.Front.DrariLin.TRNClient.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;


namespace LormeDor.Front.DrariLin
{
    [PluginLicenseModuleId(21016318)]
    public class DrariLinPlugin : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Created in the constructor. It supplies the TRN payment types for the startup checks
        /// and, per order, the TRN order looked up by DeliveryId.
        /// </summary>
        private readonly TRNClient.ApiClient _apiClient;
        /// <summary>
        /// Set by the PIN from settings as the last step of the constructor, and passed to every
        /// DeleteDiscount and AddFlexibleSumDiscount call.
        /// </summary>
        private readonly Resto.Front.Api.Data.Security.ICredentials _credentials;
        /// <summary>
        /// Holds the menu button and the notification subscription so that Dispose can release
        /// both.
        /// </summary>
        private readonly List<IDisposable> _disposebleList = new List<IDisposable>();
        /// <summary>
        /// Parsed from settings. Strings that are not GUIDs are dropped without error, so ["abc",
        /// "&lt;valid guid&gt;"] yields one entry.
        /// </summary>
        private readonly List<Guid> _orderTypesIds;
        private readonly List<Guid> _paymentTypesIds;

        // One per thread: a manual recheck and the automatic processing may run AddSum at once.
        [ThreadStatic]
        private static IDiscountType _discount;

        /// <summary>
        /// Startup order matters: the lists are logged first, then the settings are validated, and
        /// only then are the button and subscription registered. A throw at any check therefore
        /// leaves nothing registered before the catch calls Shutdown.
        /// </summary>
        public DrariLinPlugin()
        {
            try
            {
                // The Where is deferred, so each later All and Select runs the IsActive filter
                // again over the returned collection.
                var discountList = PluginContext.Operations.GetDiscountTypes().Where(d => d.IsActive);
                var discountPlus = Settings.Default.DiscountNamePlusId;
                var discountMinus = Settings.Default.DiscountNameMinusId;

                _apiClient = new TRNClient.ApiClient();
                // Fetched before validation because the payment-type check below accepts an ID
                // found either in Front or in TRN payment types.
                var trnpaymentsTypes = _apiClient.GetPaymentTypes();

                PluginContext.Log.Info("========= Avalible discounts ==========\n" + string.Join("\n",
                    discountList.Select(x => $"{(discountPlus == x.Id ? "[DiscountNamePlus] " : "")}{(discountMinus == x.Id ? "[DiscountNameMinus] " : "")}{x.Id} : {x.Name}")));

                _paymentTypesIds = Settings.Default.IncludedPaymentTypesIds.Cast<string>()
                    .Where(x => Guid.TryParse(x, out var _)).Select(x => Guid.Parse(x)).ToList();

                PluginContext.Log.Info("========= TRN Payment types ==========\n" + string.Join("\n",
                    trnpaymentsTypes.Where(x => !x.IsDeleted).Select(x => $"{(_paymentTypesIds.Any(y => y == x.Id) ? "[USED] " : "")}{x.Id} : {x.Name}")));

                var allPaymentTypes = PluginContext.Operations.GetPaymentTypes().Where(x => x.IsEnabled);

                PluginContext.Log.Info("========= IIKO FRONT Payment types ==========\n" + string.Join("\n",
                   allPaymentTypes.Select(x => $"{(_paymentTypesIds.Any(y => y == x.Id) ? "[USED] " : "")}{x.Id} : {x.Name}")));

                _orderTypesIds = Settings.Default.IncludedOrderTypesIds.Cast<string>()
                    .Where(x => Guid.TryParse(x, out var _)).Select(x => Guid.Parse(x)).ToList();

                var allOrderTypes = PluginContext.Operations.GetOrderTypes().Where(x => x.IsActive);

                PluginContext.Log.Info("========= Order types ==========\n" + string.Join("\n",
                   allOrderTypes.Select(x => $"{(_orderTypesIds.Any(y => y == x.Id) ? "[USED] " : "")}{x.Id} : {x.Name}")));

                // Guid.Empty means the setting was left unset. Both IDs are required because
                // AddSum picks one by the sign of the correction.
                if (Settings.Default.DiscountNamePlusId == Guid.Empty || Settings.Default.DiscountNameMinusId == Guid.Empty)
                {
                    PluginContext.Operations.AddErrorMessage(
                        "Plugin was disabled because DiscountName was not specified in settings.", "DrariLin");

                    throw new PluginSettingsException(
                        "Plugin was disabled because DiscountName was not specified in settings.");
                }

                // Both configured discount types must be active, since either may be applied.
                if (discountList.All(d => d.Id != Settings.Default.DiscountNamePlusId) ||
                    discountList.All(d => d.Id != Settings.Default.DiscountNameMinusId))
                {
                    PluginContext.Operations.AddErrorMessage(
                        "Plugin was disabled because the selected DiscountName was not found among active ones.", "DrariLin");

                    throw new PluginSettingsException(
                        "Plugin was disabled because the selected DiscountName was not found among active ones.");
                }

                // Throws only if none of the configured IDs matches either source. An empty list
                // also throws, because All over an empty list returns true.
                if (_paymentTypesIds.All(y => allPaymentTypes.All(x => x.Id != y) && trnpaymentsTypes.All(x => x.Id != y)))
                {
                    throw new PluginSettingsException("Payment types not configured.");
                }

                // As with payment types, an empty or entirely unmatched order-type list stops the
                // plugin.
                if (_orderTypesIds.All(y => allOrderTypes.All(x => x.Id != y)))
                {
                    throw new PluginSettingsException("Order types not configured.");
                }

                _disposebleList.Add(
                    PluginContext.Operations.AddButtonToPluginsMenu("DrariLin. Recheck order.", CheckOrder));

                // Only Created events are passed on. The handler calls DeliveryOrderChanged
                // directly, so it stays blocked through that method's sleeps.
                _disposebleList.Add(PluginContext.Notifications.DeliveryOrderChanged
                    .Where(d => d.EventType == EntityEventType.Created)
                    .Select(d => d.Entity)
                    .Subscribe(deliveryOrder =>
                    {
                        DeliveryOrderChanged(deliveryOrder);
                    }));

                PluginContext.Operations.AddNotificationMessage("DrariLinPlugin started!", "DrariLinPlugin");
                _credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoUserPin);
            }
            catch (Exception ex)
            {
                // Also catches the PluginSettingsException thrown above, so every startup failure
                // ends with an error message, a log entry and Shutdown.
                PluginContext.Operations.AddErrorMessage($"DrariLinPlugin started error.\n{ex.Message}", "DrariLinPlugin");
                PluginContext.Log.Error($"{ex}");
                PluginContext.Shutdown();
            }
        }

        /// <summary>
        /// Menu handler. It offers only orders that pass the same order-type and payment-type
        /// filter, and it uses only the view manager from the tuple.
        /// </summary>
        private void CheckOrder((IViewManager, IReceiptPrinter) tuple)
        {

            var deliveryOrders = PluginContext.Operations.GetDeliveryOrders(false).Where(x =>
                x.OrderType != null && _orderTypesIds.Contains(x.OrderType.Id) && x.Payments != null &&
                x.Payments.Any(y => _paymentTypesIds.Contains(y.Type.Id))).ToList();

            if (deliveryOrders == null || deliveryOrders.Count == 0)
            {
                tuple.Item1.ShowOkPopup("Recheck order.", $"None of the orders meet the conditions.");
                return;
            }

            // The chooser returns the index of the chosen number in deliveryOrders, or -1 when
            // nothing is chosen.
            var result = tuple.Item1.ShowChooserPopup("Select order", 
                deliveryOrders.Select(x=>$"{x.Number}").ToList(), -1);
            if (result == -1)
            {
                return;
            }

            // Re-read by Id so that the status check and the processing use the order's current
            // state rather than the list snapshot.
            var dOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrders[result].Id);

            // Only orders still in New status are corrected.
            if (dOrder.Status != OrderStatus.New)
            {
                tuple.Item1.ShowErrorPopup($"It is impossible to process an order in \"{dOrder.Status}\" status!");
                return;
            }

            // Passing true skips the 10-second wait and re-read that the automatic path performs.
            DeliveryOrderChanged(dOrder, true);
        }

        /// <summary>
        /// Shared by the creation notification and the manual recheck. Any exception other than
        /// PluginSettingsException is logged and not rethrown.
        /// </summary>
        private void DeliveryOrderChanged(IDeliveryOrder delivery, bool isManualCheck = false)
        {


            try
            {
                PluginContext.Log.Info("===================================");


                if (delivery == null)
                    return;

                PluginContext.Log.Info(
                    $"{(isManualCheck ? "Is manual recheck order!" : "New order callback called!")}" +
                    $"Order #{delivery.Number} " +
                    $"id: {delivery.Id}; " +
                    $"Delivery id: {delivery.DeliveryId}; " +
                    $"Source id: {delivery.SourceId}; " +
                    $"Order type: {delivery.OrderType?.Name}[{delivery.OrderType?.OrderServiceType}]");

                if (delivery.Payments == null || delivery.Payments.Count == 0)
                {
                    PluginContext.Log.Info("Delivery.Payments is null or delivery.Payments.Count = 0");
                    return;
                }

                if (delivery.OrderType == null)
                {
                    PluginContext.Log.Info("Order type is null");
                    return;
                }


                // Polls TRN at most 5 times. InProgress sleeps 3 s and counts an attempt. Success
                // sets the flag without counting and leaves the loop. An Error, a null result or
                // any other status counts an attempt. For example, InProgress twice then Success
                // exits after 6 s with attempts = 2.
                var getDataSuccess = false;

                var attempts = 0;
                decimal requiredOrderSum = 0;

                do
                {
                    var order = _apiClient.GetOrderById(delivery.DeliveryId.ToString());

                    if (order != null)
                    {
                        switch (order.CreationStatus)
                        {
                            case "InProgress":
                                attempts++;
                                Thread.Sleep(3000);
                                // Inside the do-while, continue jumps to the loop condition and
                                // skips the attempts++ below the switch.
                                continue;

                            case "Success":
                                // Filters on the TRN order's own order type and payment types. A
                                // mismatch ends processing without any correction.
                                if (!IsConfigConditionsMet(order.Order.OrderType.Id, order.Order.Payments.Select(x => x.PaymentType.Id).ToList()))
                                    return;
                                requiredOrderSum = order.Order.Payments.Sum(s => s.Sum);
                                getDataSuccess = true;
                                continue;
                            case "Error":
                                // When TRN reports this error, the required sum falls back to the
                                // Front order's own payments, after the same filter on its type
                                // and payments.
                                if (order.ErrorInfo.Message.Contains("Cafe session is closed on cash register"))
                                {
                                    if (!IsConfigConditionsMet(delivery.OrderType.Id, delivery.Payments.Select(x => x.Type.Id).ToList()))
                                        return;

                                    requiredOrderSum = delivery.Payments.Sum(s => s.Sum);
                                    getDataSuccess = true;
                                }

                                break;
                        }

                        attempts++;
                    }
                    else
                    {
                        attempts++;
                    }

                    continue;
                } while (attempts < 5 && !getDataSuccess);


                // A zero or negative payments total, or five failed polls, leads to the log line
                // below and no change.
                if (getDataSuccess && requiredOrderSum > decimal.Zero)
                {
                    if (!isManualCheck)
                    {
                        // Only the automatic path waits 10 seconds, then re-reads the order for its
                        // current `ResultSum`. A manual recheck compares straight away.
                        Thread.Sleep(10000);
                        delivery = PluginContext.Operations.GetDeliveryOrderById(delivery.Id);
                    }

                    PluginContext.Log.Info($"Order payments sum from the site: {requiredOrderSum}.");
                    PluginContext.Log.Info($"Order sum from iiko : {delivery.ResultSum}");
                    // Worked example: TRN total 1000 and ResultSum 950 give +50, so AddSum uses
                    // the DiscountNamePlusId type. ResultSum 1100 gives -100, so it uses the
                    // DiscountNameMinusId type with 100.
                    var correctionSum = requiredOrderSum - delivery.ResultSum;


                    if (correctionSum != decimal.Zero)
                    {
                        // If the correction exceeds MaxCorrectionSum, AddSum rethrows
                        // PluginSettingsException. The empty catch then ends this method and no
                        // rechecks run.
                        AddSum(correctionSum, delivery);


                        // With a setting of 0, no recheck runs after the first AddSum.
                        var retryCount = Settings.Default.СorrectionAttemptsNumber;

                        for (var i = 1; i <= retryCount; i++)
                        {
                            PluginContext.Log.Info($"Recheck sum's ({i})");

                            // Re-read on each pass because the discount applied by AddSum changes
                            // ResultSum.
                            var deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(delivery.Id);
                            correctionSum = requiredOrderSum - deliveryOrder.ResultSum;

                            if (correctionSum == decimal.Zero)
                            {
                                PluginContext.Log.Info($"CorrectionSum : {correctionSum}");
                                break;
                            }

                            PluginContext.Log.Info($"Order sum from iiko : {deliveryOrder.ResultSum}");

                            // `AddSum` returns true for the entity-conflict cases and false
                            // otherwise. On true, the loop bound grows by one, up to twice the
                            // configured number, which adds another recheck after 3 seconds.
                            var entityConflict = AddSum(correctionSum, deliveryOrder);
                            if (entityConflict && retryCount < 2 * Settings.Default.СorrectionAttemptsNumber)
                            {
                                Thread.Sleep(3000);
                                retryCount ++;
                            }

                        }

                        return;
                    }

                    PluginContext.Log.Info($"CorrectionSum: {correctionSum}");
                    return;
                }


                PluginContext.Log.Info("Order is null or requiredOrderSum = 0");


            }
            catch (PluginSettingsException)
            {
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// True only when orderTypeId is among the configured order types and at least one of
        /// paymentTypesIds is among the configured payment types. An empty paymentTypesIds gives
        /// false.
        /// </summary>
        private bool IsConfigConditionsMet(Guid orderTypeId, List<Guid> paymentTypesIds)
        {
            if (_orderTypesIds.All(x => x != orderTypeId)
                || paymentTypesIds.All(x => _paymentTypesIds.All(y => y != x)))
            {
                PluginContext.Log.Info("The order is an excluded type or not contains included payment types");
                return false;
            }

            return true;
        }



        /// <summary>
        /// Applies |correctionSum| as a flexible-sum discount of the type chosen by its sign. Zero
        /// takes the minus branch and ends with no discount added unless an existing one is merged
        /// in. Returns true only for an EntityAlreadyInUseException from the add, or an
        /// EntityAlreadyInUseException or EntityModifiedException caught by the outer handler.
        /// </summary>
        private bool AddSum(decimal correctionSum, IDeliveryOrder deliveryOrder)
        {

            try
            {

                if (correctionSum > decimal.Zero)
                {
                    _discount = PluginContext.Operations.GetDiscountTypeById(Settings.Default.DiscountNamePlusId);

                    if (_discount != null)
                        PluginContext.Log.Info(
                            $"Selected discount type is: id: {_discount.Id} Name: {_discount.Name}");
                }
                else
                {
                    _discount = PluginContext.Operations.GetDiscountTypeById(Settings.Default.DiscountNameMinusId);

                    if (_discount != null)
                        PluginContext.Log.Info(
                            $"Selected discount type is: id: {_discount.Id} Name: {_discount.Name}");

                    // From here on correctionSum is the absolute value, which the limit check and
                    // the discount amount both use.
                    correctionSum = -correctionSum;
                }

                // The limit is compared with the absolute value. With a limit of 500, a correction
                // of -600 becomes 600 and throws.
                if (correctionSum > Settings.Default.MaxCorrectionSum)
                {
                    throw new PluginSettingsException(
                        $"The correction sum ${correctionSum} exceeded the sum from the config ${Settings.Default.MaxCorrectionSum}");
                }

                PluginContext.Log.Info(
                    $"CorrectionSum {correctionSum}, discount {_discount.Name}, delivery {deliveryOrder.Number}");


                // An existing discount counts as the same when its discount type has the same name
                // as the chosen type.
                var haveDisc = deliveryOrder.AppliedDiscounts?.FirstOrDefault(d =>
                    d.Discount.DiscountType.Name == _discount.Name);
                if (haveDisc != null)
                {
                    PluginContext.Log.Info("Order already has this discount.");

                    // The existing amount is folded in, sign removed, because that discount is
                    // deleted next. Existing 30 plus a correction of 20 gives a single new
                    // discount of 50.
                    correctionSum += haveDisc.DiscountSum > decimal.Zero
                        ? haveDisc.DiscountSum
                        : -haveDisc.DiscountSum;

                    PluginContext.Log.Info($"Changed summToAdd to {correctionSum}");

                    PluginContext.Operations.DeleteDiscount(haveDisc.Discount, deliveryOrder, _credentials);

                    PluginContext.Log.Info("Discount deleted from order.");
                }

                if (correctionSum > decimal.Zero)
                {
                    try
                    {
                        // The order is read again after a possible deletion, so the add works on
                        // the order as it now stands.
                        deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                        PluginContext.Operations.AddFlexibleSumDiscount(correctionSum, _discount, deliveryOrder, _credentials);
                        PluginContext.Log.Info("Discount added.");

                    }
                    catch (EntityAlreadyInUseException ex)
                    {
                        PluginContext.Log.Error($"Failed to apply current discount type: {_discount.Id}. {ex.Message}");
                        // Only this inner case returns true. EntityModifiedException and
                        // EntityUsingException here are logged and fall through to return false.
                        return true;
                    }
                    catch (EntityModifiedException ex)
                    {
                        PluginContext.Log.Error($"Failed to apply current discount type: {_discount.Id}. {ex.Message}");
                    }
                    catch (EntityUsingException ex)
                    {
                        PluginContext.Log.Error($"Failed to apply current discount type: {_discount.Id}. {ex.Message}\n{JsonConvert.SerializeObject(deliveryOrder.Discounts)}\n{JsonConvert.SerializeObject(deliveryOrder.AppliedDiscounts)}");
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error($"Failed to apply current discount type: {_discount.Id}", ex);
                        // Any other failure of the add is logged, and the method waits 10 s before
                        // returning false.
                        Thread.Sleep(10000);

                    }
                    
                    
                }
                else
                {
                    PluginContext.Log.Info($"CorrectionSum : {correctionSum}");
                }
            }
            catch (PluginSettingsException ex)
            {
                // Rethrown so that DeliveryOrderChanged stops correcting this order.
                PluginContext.Log.Warn($"Failed to apply current discount type: {_discount.Id}. {ex.Message}");
                throw;
            }
            catch (EntityAlreadyInUseException ex)
            {
                // Reached by failures outside the add, such as from DeleteDiscount or the
                // discount-type lookup.
                PluginContext.Log.Error(ex.Message ?? "");
                return true;
            }
            catch (EntityModifiedException ex)
            {
                PluginContext.Log.Error(ex.Message ?? "");
                return true;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message ?? "");
            }

            return false;
        }

        /// <summary>
        /// Releases the button and the subscription. Null entries are skipped by the
        /// null-conditional call.
        /// </summary>
        public void Dispose()
        {
            foreach (var disposeble in _disposebleList)
            {
                disposeble?.Dispose();
            }
        }
    }
}
