/*
 * Takes fulfillment messages from a message queue and writes each one to a remote OData service as
 * an order. The handler decodes the payload, enriches the reader's tags and deserializes the body.
 * It numbers each fulfillment line and links it to a product and SKU instance, creating either
 * through SyncNewItem when lookups find none. It then gives party types to addressed parties and
 * posts the fulfillment to SyncNewOrder. Any exception from Web escapes the handler before the
 * acknowledgement is returned.
 */
using Foundry.IntegrationGateway.Common;
using Foundry.IntegrationGateway.Common.ClientApi;
using System;
using System.Linq;
using TrueCommerce.DataHub.Models;
using System.Text;
using System.Collections.Generic;

namespace Foundry.IntegrationGateway.Components.DatahubOrderWriter
{


    public class Program : Starter
    {
        MqReader _fromMq;

        public Program()
        {
            LifeSpan = App<Settings>.Instance.LifeSpan;
        }

        static void Main(string[] args) => Start<Program>(args);

        /// <summary>
        /// Doubling single quotes keeps the value inside the quoted OData literal, and escaping
        /// makes it fit a query string; null becomes an empty literal. Example: O'Neil becomes
        /// O''Neil before escaping.
        /// </summary>
        static string ODataLiteral(string value) => Uri.EscapeDataString((value ?? string.Empty).Replace("'", "''"));

        protected override void Initialize(string[] args = null)
        {
            _fromMq = App<MqSettings>.Instance.CreateFromEndPoint();

            _fromMq.ReadFromAsync(async payload =>
            {
                string body = Encoding.Default.GetString(payload);
                // Tags are written before deserialization, so they are set even when the body
                // fails to parse.
                _fromMq.WriteTags(App<Settings>.Instance.EnrichInbound(_fromMq.Tags, body));

                var fulfillment = Utils.DeseSerializeFromJson<Fulfillment>(body, true);

                for (int i = 0; i < fulfillment.FulfillmentLines.Count; i++)
                {
                    var currentFulfillmentLine = fulfillment.FulfillmentLines[i];

                    // This overwrites incoming numbers with 1-based positions, so the third line
                    // gets "3".
                    currentFulfillmentLine.LineNumber = $"{i + 1}";

                    var productList = await Web.GetInvokeAsync<List<Item>>(
                    $"odata/ItemCollection?$expand=ItemInstances,ItemGroup&$filter=ProductCode eq '{ODataLiteral(currentFulfillmentLine.ProductCode)}'", "value");


                    // Checking first turns duplicates into a BusinessException naming the product
                    // code, before SingleOrDefault could throw its own exception.
                    if (productList.Count > 1)
                        throw new BusinessException($"More than one Product found: [{currentFulfillmentLine.ProductCode}]");

                    Item product = productList.SingleOrDefault();

                    if (product == null)
                    {
                        // The new product goes under the configured default item group and carries
                        // the line's instance, so the next lookup returns it with its instances.
                        await Web.PostInvokeAsync<Item>("odata/SyncNewItem", new Item
                        {
                            ProductCode = currentFulfillmentLine.ProductCode,
                            ItemGroup = new ItemGroup
                            {
                                Name = App<Settings>.Instance.DefaultItemGroupName
                            },
                            ItemInstances = new List<ItemInstance> { currentFulfillmentLine.ItemInstance }
                        });


                        // First throws if the product still cannot be found after creation.
                        product = (await Web.GetInvokeAsync<List<Item>>(
                        $"odata/ItemCollection?$expand=ItemInstances,ItemGroup&$filter=ProductCode eq '{ODataLiteral(currentFulfillmentLine.ProductCode)}'", "value")).First();

                        Starter.ReportConsole($"Product [{currentFulfillmentLine.ProductCode}] created");
                    }

                    currentFulfillmentLine.Item = product;

                    if (!string.IsNullOrWhiteSpace(currentFulfillmentLine.ItemInstance?.Sku))
                    {
                        // SingleOrDefault throws if the product already holds two instances with
                        // this SKU.
                        var itemInstance = product.ItemInstances.SingleOrDefault(c => c.Sku == currentFulfillmentLine.ItemInstance.Sku);


                        if (itemInstance == null)
                        {
                            // The whole product is synced again with the new instance appended.
                            // The instance is then read back by the line's instance Id.
                            product.ItemInstances.Add(currentFulfillmentLine.ItemInstance);
                            await Web.PostInvokeAsync<Item>("odata/SyncNewItem", product);


                            itemInstance = (await Web.GetInvokeAsync<List<ItemInstance>>(
                            $"odata/ItemInstanceCollection?$filter=Id eq {currentFulfillmentLine.ItemInstance.Id}", "value")).Single();

                            Starter.ReportConsole($"Item [{currentFulfillmentLine.ItemInstance.Sku}] for Product [{product.ProductCode}] created");
                        }

                        currentFulfillmentLine.ItemInstance = itemInstance;
                    }






                }

                foreach (var p in fulfillment.FulfillmentParties)
                {
                    // A party type is built only when one is absent, so an existing type is kept.
                    if (!string.IsNullOrEmpty(p.AddressType) && p.PartyType == null)
                    {
                        p.PartyType = new PartyType
                        {
                            Name = p.AddressType,
                            Description = p.AddressType
                        };
                    }
                }

                await Web.WebInvokeAsync("odata/SyncNewOrder", System.Net.Http.HttpMethod.Post, fulfillment);




                Starter.ReportConsole($"Fulfillment [{fulfillment.CustomerOrderNumber}] created");


                // This is reached only after every lookup and sync call has succeeded.
                return AknowledgeStatus.ACK;
            });
        }
        protected override void Stop()
        {
            _fromMq.Dispose();
        }
    }
}
