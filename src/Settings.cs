/*
 * Configuration for the order writer: the service base URL and the fallback item group name.
 */
using Foundry.IntegrationGateway.Common;
using Foundry.IntegrationGateway.Common.ClientApi;

namespace Foundry.IntegrationGateway.Components.DatahubOrderWriter
{
    public class Settings : AuthSettings
    {
        public string MtUrl { get; set; }
        public string DefaultItemGroupName { get; set; }
    }
}
