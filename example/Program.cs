// Does the front program's part: loads the front's state into the in-memory front, creates the
// plug-in, then lets delivery orders arrive and presses the plug-in's menu button, as typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.UI;

namespace LormeDor.Front.DrariLin.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // args[0] names a JSON file whose lists fill the front's discount, payment and order
            // types and its delivery orders.
            var front = JsonConvert.DeserializeObject<InMemoryFront>(File.ReadAllText(args[0]));
            // The front serves as all three services, and its Shutdown backs
            // PluginContext.Shutdown, so a shutdown the plug-in requests sets front.IsShutDown.
            PluginContext.Initialize(front, front, front, front.Shutdown);
            var plugin = new DrariLinPlugin();
            // The plug-in can request its shutdown while being constructed, so the flag is checked
            // before the command loop, giving exit code 1.
            if (front.IsShutDown)
            {
                Console.WriteLine("The plug-in shut itself down.");
                return 1;
            }

            PrintOrders(front);
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                if (line.StartsWith("create "))
                {
                    // Substring(7) drops the seven characters of "create " to leave the path; the
                    // order is stored and published as created to DeliveryOrderChanged
                    // subscribers.
                    front.AddDeliveryOrder(JsonConvert.DeserializeObject<DeliveryOrder>(File.ReadAllText(line.Substring(7))));
                }
                else if (line == "recheck")
                {
                    // The indexer throws KeyNotFoundException when no button has this caption; no
                    // receipt printer is passed.
                    front.PluginsMenu["DrariLin. Recheck order."]((new ConsoleViewManager(), null));
                }
                else
                {
                    Console.WriteLine("Commands: create ORDER.json, recheck, quit");
                }

                PrintOrders(front);
            }

            plugin.Dispose();
            return 0;
        }

        private static void PrintOrders(InMemoryFront front)
        {
            foreach (var order in front.DeliveryOrders)
            {
                // A surcharge shows as a negative sum: goods of 990 with a surcharge of 10 print
                // as ResultSum 1000; Surcharge -10.
                Console.WriteLine($"Order #{order.Number} {order.Status} ResultSum {order.ResultSum}" + string.Concat(
                    order.AppliedDiscounts.Select(x => $"; {x.Discount.DiscountType.Name} {x.DiscountSum}")));
            }
        }

        /// <summary>
        /// The front's popups, on the console.
        /// </summary>
        private class ConsoleViewManager : IViewManager
        {
            public void ShowOkPopup(string title, string message)
            {
                Console.WriteLine($"[popup] {title}: {message}");
            }

            public int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex)
            {
                Console.WriteLine($"[chooser] {title} (type a number, or an empty line to dismiss):");
                for (var i = 0; i < items.Count; i++)
                {
                    Console.WriteLine($"  {i + 1}. {items[i]}");
                }

                var choice = Console.ReadLine();
                // The typed number counts from 1, so 2 gives index 1; an empty or blank line gives
                // -1 for dismissed, and text that is not a number makes int.Parse throw.
                return string.IsNullOrWhiteSpace(choice) ? -1 : int.Parse(choice) - 1;
            }

            public void ShowErrorPopup(string message)
            {
                Console.WriteLine($"[error popup] {message}");
            }
        }
    }
}
