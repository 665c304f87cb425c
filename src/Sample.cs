/*
 * Defines a plain class whose only member is a settable string property.
 */
using System.Net.Http;
using System.Xml.Serialization;

namespace Foundry.IntegrationGateway.Components.DatahubOrderWriter
{
    public class Sample
    {
        public string serializedData
        {
            get;
            set;
        }
    }
}
