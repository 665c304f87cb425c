/*
 * Runs the order writer end to end against the in-memory web service, one message file per test,
 * and checks what reached the service and what stayed in the queue folder. Each test calls Run,
 * which points the shared settings at a fresh temporary folder and a service URL, clears the
 * recorded orders and runs the service until its LifeSpan ends. Run clears only Orders, so items
 * added by one test stay for later ones, and the tests use different product codes.
 */
using Foundry.IntegrationGateway.Common;
using Foundry.IntegrationGateway.Components.DatahubOrderWriter;
using MtServer;
using System;
using System.IO;
using System.Linq;
using TrueCommerce.DataHub.Models;
using Xunit;

namespace OrderWriter.Tests
{
    public class OrderWriterTests
    {
        const string Url = "http://127.0.0.1:5099";
        /// <summary>
        /// The static constructor starts the server once, before the first test, and Start returns
        /// only after the server is listening.
        /// </summary>
        static OrderWriterTests() => Server.Start(Url);

        /// <summary>
        /// Runs the service as Main does on one message file and returns the queue folder.
        /// </summary>
        static string Run(string message, string mtUrl = Url)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "order.json"), message);
            Server.Orders.Clear();
            // Instance is one shared object per type, so these assignments carry over and each run
            // sets all three again.
            App<MqSettings>.Instance.EndPoint = folder;
            App<Settings>.Instance.MtUrl = mtUrl;
            App<Settings>.Instance.LifeSpan = TimeSpan.FromSeconds(1);
            Starter.Start<Program>(null);
            return folder;
        }

        [Fact]
        public void WritesOrderCreatingProductAndVariant()
        {
            // Expected: the lines become 1, 2, 3 whatever numbers they had; one item with the
            // default group; variants A and B, with the repeated Id 1 kept once. The apostrophe
            // tests the doubled-quote escape in the server's filter.
            var folder = Run("""
                { "CustomerOrderNumber": "PO-1", "FulfillmentLines": [
                  { "LineNumber": "7", "ProductCode": "O'Neil", "ItemInstance": { "Id": 1, "Sku": "A" } },
                  { "ProductCode": "O'Neil", "ItemInstance": { "Id": 2, "Sku": "B" } },
                  { "ProductCode": "O'Neil", "ItemInstance": { "Id": 1, "Sku": "A" } } ],
                  "FulfillmentParties": [ { "AddressType": "ShipTo" },
                  { "AddressType": "BillTo", "PartyType": { "Name": "Payer" } } ] }
                """);

            var order = Server.Orders.Single();
            Assert.Equal(new[] { "1", "2", "3" }, order.FulfillmentLines.Select(l => l.LineNumber));
            var item = Server.Items.Single(i => i.ProductCode == "O'Neil");
            Assert.Equal(App<Settings>.Instance.DefaultItemGroupName, item.ItemGroup.Name);
            Assert.Equal(new[] { "A", "B" }, item.ItemInstances.Select(c => c.Sku));
            // A party without a PartyType should get one whose Description is its AddressType.
            Assert.Equal("ShipTo", order.FulfillmentParties[0].PartyType.Description);
            Assert.Equal("Payer", order.FulfillmentParties[1].PartyType.Name);
            // An ACK deletes the file, so the folder should be empty.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void DuplicateProductCodeIsRefused()
        {
            // Two items with one code make the lookup ambiguous, so the message should be refused
            // without an order.
            Server.Items.Add(new Item { ProductCode = "Twin" });
            Server.Items.Add(new Item { ProductCode = "Twin" });

            var folder = Run("""{ "FulfillmentLines": [ { "ProductCode": "Twin" } ] }""");

            Assert.Empty(Server.Orders);
            Assert.True(File.Exists(Path.Combine(folder, "order.nack")));
        }

        [Fact]
        public void WebErrorIsRefused()
        {
            // The "/none" prefix points every call at paths the server does not map.
            var folder = Run("""{ "FulfillmentLines": [ { "ProductCode": "P" } ] }""", Url + "/none");

            Assert.Empty(Server.Orders);
            Assert.True(File.Exists(Path.Combine(folder, "order.nack")));
        }
    }
}
