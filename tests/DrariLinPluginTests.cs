/*
 * Tests run the plug-in against the in-memory front and the ordering-service replacement. Each
 * test object starts a Server on a free loopback port and points the settings at it. StartPlugin
 * writes the service's data to a temporary file, which the Server reads again for every request,
 * and then constructs the plug-in. Orders reach the plug-in either through AddDeliveryOrder, which
 * publishes them as created, or through Recheck, which presses the recheck button with a view
 * manager that always picks the first item. xUnit builds a new object for each test and disposes
 * it afterwards, which stops the server and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LormeDor.Front.DrariLin.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.UI;
using TrnServer;
using Xunit;

namespace LormeDor.Front.DrariLin.Tests
{
    /// <summary>
    /// The plug-in as the front uses it: the in-memory front as PluginContext, the ordering-service
    /// replacement on loopback, the settings' defaults for the discount, payment and order type ids.
    /// </summary>
    public class DrariLinPluginTests : IDisposable
    {
        private const string RecheckButton = "DrariLin. Recheck order.";
        /// <summary>
        /// IsSurcharge makes the stub front store sums added with this type as negative DiscountSum
        /// values, so a surcharge of 10 gives DiscountSum -10 and raises ResultSum by 10.
        /// </summary>
        private static readonly DiscountType Surcharge = new DiscountType
            { Id = new Guid("45add542-05ec-4d97-b15b-77d6317d5261"), Name = "Surcharge", IsActive = true, IsSurcharge = true };
        private static readonly DiscountType Discount = new DiscountType
            { Id = new Guid("34ebd6df-de6e-4608-9fb6-143561b58520"), Name = "Discount", IsActive = true };
        private static readonly PaymentType SitePayment = new PaymentType
            { Id = new Guid("59581e19-a2a6-b14f-2f06-e3cb78fe7311"), Name = "Site", IsEnabled = true };
        private static readonly OrderType Courier = new OrderType
            { Id = new Guid("76067ea3-356f-eb93-9d14-1fa00d082c4e"), Name = "Courier", IsActive = true };
        /// <summary>
        /// Pickup gets a new id on each run, so it never matches the courier type that FrontOrder
        /// and ServiceOrder use by default.
        /// </summary>
        private static readonly OrderType Pickup = new OrderType { Id = Guid.NewGuid(), Name = "Pickup", IsActive = true };
        /// <summary>
        /// The same random id goes into Settings.OrgId and into the service data, so the
        /// organization the plug-in is configured with is the one the Server holds; the Server
        /// compares ids ignoring case.
        /// </summary>
        private static readonly Guid OrganizationId = Guid.NewGuid();

        private readonly string _dataPath = Path.GetTempFileName();
        private readonly Server _server;
        private readonly InMemoryFront _front = new InMemoryFront
        {
            DiscountTypes = { Surcharge, Discount },
            PaymentTypes = { SitePayment },
            OrderTypes = { Courier, Pickup }
        };
        private readonly ChoosingViewManager _viewManager = new ChoosingViewManager();

        public DrariLinPluginTests()
        {
            // Binding port 0 lets the system choose a free loopback port; the listener is stopped
            // at once so the Server can take that port.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            var port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            _server = new Server(_dataPath, $"http://127.0.0.1:{port}/");
            _server.Start();

            // Settings.Default is shared by every test in the process, so Reload brings back the
            // stored values before this test's overrides, and one test's changes do not carry into
            // the next.
            Settings.Default.Reload();
            Settings.Default.TRNBaseURL = $"http://127.0.0.1:{port}";
            Settings.Default.TRNApiLogin = "test-login";
            Settings.Default.OrgId = OrganizationId;
            // PluginContext is static, so each test binds it to its own front before any plug-in
            // is constructed.
            PluginContext.Initialize(_front, _front, _front, _front.Shutdown);
        }

        public void Dispose()
        {
            _server.Dispose();
            File.Delete(_dataPath);
        }

        [Fact]
        public void Start_AddsRecheckButtonAndSaysStarted()
        {
            using (StartPlugin())
            {
                Assert.Contains(RecheckButton, _front.PluginsMenu.Keys);
                Assert.Contains("DrariLinPlugin started!", _front.NotificationMessages);
                Assert.False(_front.IsShutDown);
            }
        }

        [Fact]
        public void Start_WithoutPlusDiscountId_ShowsErrorAndShutsDown()
        {
            // An empty plus-discount id is expected to stop the plug-in during construction,
            // before it adds its menu button.
            Settings.Default.DiscountNamePlusId = Guid.Empty;
            using (StartPlugin())
            {
                Assert.Contains("Plugin was disabled because DiscountName was not specified in settings.", _front.ErrorMessages);
                Assert.True(_front.IsShutDown);
                Assert.Empty(_front.PluginsMenu);
            }
        }

        [Fact]
        public void Start_WithWrongApiLogin_ShutsDown()
        {
            // A login that differs from the data file's apiLogin makes the Server answer the token
            // request with 401.
            Settings.Default.TRNApiLogin = "wrong-login";
            using (StartPlugin())
            {
                Assert.True(_front.IsShutDown);
                Assert.Empty(_front.PluginsMenu);
            }
        }

        [Fact]
        public void NewOrder_BelowPaidSum_GetsSurchargeOfPlusType()
        {
            // Goods of 990 against 1000 paid on the service call for 10 more; the stub front
            // records that surcharge as -10, so ResultSum is 990 - (-10) = 1000.
            var order = FrontOrder(990);
            using (StartPlugin(ServiceOrder(order, 1000)))
            {
                // The asserts follow right after this call, so the plug-in's work on the order
                // must finish inside the Subject's OnNext, which calls subscribers synchronously.
                _front.AddDeliveryOrder(order);

                var applied = Assert.Single(order.AppliedDiscounts);
                Assert.Equal(Surcharge.Id, applied.Discount.DiscountType.Id);
                Assert.Equal(-10m, applied.DiscountSum);
                Assert.Equal(1000m, order.ResultSum);
            }
        }

        [Fact]
        public void NewOrder_ChangedOnTheFrontDuringTheWait_IsComparedAsItIsAfterIt()
        {
            var order = FrontOrder(990);
            // The replacement shares the order's Id, and its goods already equal the 1000 paid, so
            // no correction is expected on it.
            var changed = FrontOrder(1000);
            changed.Id = order.Id;
            // The front holds a newer version of the order by the time the plug-in's wait ends.
            _front.DeliveryOrderChanged.Subscribe(e => _front.DeliveryOrders[_front.DeliveryOrders.IndexOf(order)] = changed);
            using (StartPlugin(ServiceOrder(order, 1000)))
            {
                _front.AddDeliveryOrder(order);

                Assert.Empty(changed.AppliedDiscounts);
            }
        }

        [Fact]
        public void Stop_RemovesButtonAndLeavesNewOrders()
        {
            var order = FrontOrder(990);
            // The plug-in is disposed before the order arrives, so neither its button nor its
            // handling of new orders should remain.
            StartPlugin(ServiceOrder(order, 1000)).Dispose();

            _front.AddDeliveryOrder(order);

            Assert.Empty(_front.PluginsMenu);
            Assert.Equal(990m, order.ResultSum);
        }

        [Fact]
        public void Recheck_ChosenOrderAbovePaidSum_GetsDiscountOfMinusType()
        {
            // 1010 against 1000 paid calls for taking off 10 with the non-surcharge type, stored
            // as +10, so ResultSum becomes 1000.
            var order = FrontOrder(1010);
            var applied = Recheck(order, ServiceOrder(order, 1000));

            Assert.Equal(Discount.Id, Assert.Single(applied).Discount.DiscountType.Id);
            Assert.Equal(1000m, order.ResultSum);
        }

        [Fact]
        public void Recheck_WithoutQualifyingOrder_ShowsOkPopup()
        {
            var order = FrontOrder(1010);
            order.OrderType = Pickup;

            Assert.Empty(Recheck(order, ServiceOrder(order, 1000)));
            Assert.Equal(new[] { "None of the orders meet the conditions." }, _viewManager.Popups);
        }

        [Fact]
        public void Recheck_OrderNotNew_ShowsErrorAndLeavesIt()
        {
            var order = FrontOrder(1010);
            // The last popup is checked, since the error about the chosen order comes after
            // anything shown before it.
            order.Status = OrderStatus.Bill;

            Assert.Empty(Recheck(order, ServiceOrder(order, 1000)));
            Assert.Equal("It is impossible to process an order in \"Bill\" status!", _viewManager.Popups.Last());
        }

        [Fact]
        public void Recheck_CorrectionAboveMaxCorrectionSum_IsNotApplied()
        {
            // A correction of 50 is expected to exceed the settings' default limit, while the
            // corrections of 10 in the other tests stay within it.
            var order = FrontOrder(1050);

            Assert.Empty(Recheck(order, ServiceOrder(order, 1000)));
            Assert.Equal(1050m, order.ResultSum);
        }

        [Fact]
        public async Task Recheck_OrderInUseByAnotherUser_EndsAfterLimitedRetries()
        {
            // Keeping the order in OrdersInUse makes every AddFlexibleSumDiscount throw
            // EntityAlreadyInUseException, so only the attempts setting, lowered here to 1, can
            // end the recheck.
            Settings.Default.СorrectionAttemptsNumber = 1;
            var order = FrontOrder(1010);
            _front.OrdersInUse.Add(order.Id);

            // The recheck runs on a pool thread so that, if it kept retrying, WhenAny would return
            // the 30-second delay and Assert.Same would fail instead of the test hanging.
            var recheck = Task.Run(() => Recheck(order, ServiceOrder(order, 1000)));

            Assert.Same(recheck, await Task.WhenAny(recheck, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Empty(await recheck);
        }

        [Fact]
        public void Recheck_ExistingDiscountOfSameType_IsReplacedByOneCoveringBoth()
        {
            // Goods of 985 with a surcharge of 10 give 995, so 5 more is needed; the test expects
            // one surcharge of 15 in place of the old 10 plus a new 5, giving 985 + 15 = 1000.
            var order = FrontOrder(985);
            order.AppliedDiscounts = new[]
            {
                new AppliedDiscountItem { Discount = new DiscountItem { DiscountType = Surcharge }, DiscountSum = -10 }
            };

            var applied = Recheck(order, ServiceOrder(order, 1000));

            Assert.Equal(-15m, Assert.Single(applied).DiscountSum);
            Assert.Equal(1000m, order.ResultSum);
        }

        [Fact]
        public void Recheck_CafeSessionClosed_UsesFrontOrdersOwnPayments()
        {
            var order = FrontOrder(990);
            // The service reports an error instead of an order; the test expects the 1000 paid on
            // the front order itself to lead to a surcharge of 10.
            var closed = new
            {
                id = order.DeliveryId,
                creationStatus = "Error",
                errorInfo = new { message = "Cafe session is closed on cash register 3" }
            };

            Assert.Single(Recheck(order, closed));
            Assert.Equal(1000m, order.ResultSum);
        }

        [Fact]
        public void Recheck_OrderTypeExcludedOnService_IsLeftAsItIs()
        {
            var order = FrontOrder(1010);

            Assert.Empty(Recheck(order, ServiceOrder(order, 1000, Pickup.Id)));
        }

        /// <summary>
        /// The data file is written before the plug-in is constructed, because a wrong login
        /// already shuts the plug-in down during construction; the given objects become the
        /// service's orders array.
        /// </summary>
        private DrariLinPlugin StartPlugin(params object[] serviceOrders)
        {
            File.WriteAllText(_dataPath, JsonConvert.SerializeObject(new
            {
                apiLogin = "test-login",
                organizationId = OrganizationId,
                paymentTypes = new[] { new { id = SitePayment.Id, name = "Site", isDeleted = false } },
                orders = serviceOrders
            }));
            return new DrariLinPlugin();
        }

        /// <summary>
        /// Puts the order on the front, presses the recheck button, chooses the first order listed,
        /// and returns the order's applied discounts.
        /// </summary>
        private IReadOnlyList<AppliedDiscountItem> Recheck(DeliveryOrder order, object serviceOrder)
        {
            // The order is added without publishing a created event, so only the recheck button
            // brings it to the plug-in.
            _front.DeliveryOrders.Add(order);
            using (StartPlugin(serviceOrder))
            {
                _front.PluginsMenu[RecheckButton]((_viewManager, null));
            }

            // The stub front assigns a new list to the stored order, which is this same object, so
            // the returned list reflects the recheck.
            return order.AppliedDiscounts;
        }

        /// <summary>
        /// A front delivery order of the courier type, paid 1000 on the site.
        /// </summary>
        private static DeliveryOrder FrontOrder(decimal goodsSum)
        {
            // Each order gets its own DeliveryId, which ServiceOrder copies into the service
            // order's id to pair the two.
            return new DeliveryOrder
            {
                Id = Guid.NewGuid(),
                Number = 7,
                DeliveryId = Guid.NewGuid(),
                OrderType = Courier,
                GoodsSum = goodsSum,
                Payments = new[] { new PaymentItem { Type = SitePayment, Sum = 1000 } }
            };
        }

        private static object ServiceOrder(DeliveryOrder order, decimal paid, Guid? orderTypeId = null)
        {
            return new
            {
                id = order.DeliveryId,
                creationStatus = "Success",
                order = new
                {
                    orderType = new { id = orderTypeId ?? Courier.Id },
                    payments = new[] { new { paymentType = new { id = SitePayment.Id }, sum = paid } }
                }
            };
        }

        /// <summary>
        /// Records the popups and always chooses the first item.
        /// </summary>
        private class ChoosingViewManager : IViewManager
        {
            public List<string> Popups { get; } = new List<string>();

            public void ShowOkPopup(string title, string message)
            {
                Popups.Add(message);
            }

            public int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex)
            {
                // Index 0 picks the first listed order; -1, the dismissed case, is never returned,
                // and selectedIndex is ignored.
                return 0;
            }

            public void ShowErrorPopup(string message)
            {
                Popups.Add(message);
            }
        }
    }
}
