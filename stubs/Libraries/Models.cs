// Stand-in for the outside order models: only the properties that src/ reads or sets.
using System.Collections.Generic;

namespace TrueCommerce.DataHub.Models
{
    public class Fulfillment
    {
        public string CustomerOrderNumber { get; set; }
        public List<FulfillmentLine> FulfillmentLines { get; set; }
        public List<FulfillmentParty> FulfillmentParties { get; set; }
    }

    public class FulfillmentLine
    {
        public string LineNumber { get; set; }
        public string ProductCode { get; set; }
        public Item Item { get; set; }
        public ItemInstance ItemInstance { get; set; }
    }

    public class FulfillmentParty
    {
        public string AddressType { get; set; }
        public PartyType PartyType { get; set; }
    }

    public class PartyType
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Item
    {
        public string ProductCode { get; set; }
        public ItemGroup ItemGroup { get; set; }
        public List<ItemInstance> ItemInstances { get; set; }
    }

    public class ItemGroup
    {
        public string Name { get; set; }
    }

    public class ItemInstance
    {
        public int Id { get; set; }
        public string Sku { get; set; }
    }
}
