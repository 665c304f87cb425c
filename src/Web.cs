/*
 * Sends signed HTTP requests to the service at MtUrl and turns JSON responses into typed objects.
 * The typed Get and Post helpers call the string variants, which call WebInvokeAsync. That method
 * builds, signs and sends the request and throws on a non-success status, so callers receive only
 * successful responses. The root argument names the JSON property to deserialize, such as the
 * OData value array.
 */
using Foundry.IntegrationGateway.Common;
using Foundry.IntegrationGateway.Common.ClientApi;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Foundry.IntegrationGateway.Components.DatahubOrderWriter
{
    public static class Web
    {
        // One client for all calls, so connections are pooled and reused rather than left open.
        static readonly HttpClient Client = new HttpClient();

        public static async Task<T> GetInvokeAsync<T>(string url, string root = null) where T : class
        {


            return Utils.DeseSerializeFromJObject<T>(await Web.GetInvokeAsync(url), root);
        }


        public static async Task<string> GetInvokeAsync(string url)
        {
            var result = await Web.WebInvokeAsync(url);

            return await result.Content.ReadAsStringAsync();
        }

        public static async Task<T> PostInvokeAsync<T>(string url, object payload, string root = null) where T : class
        {


            return Utils.DeseSerializeFromJObject<T>(await Web.PostInvokeAsync(url, payload), root);
        }

        public static async Task<string> PostInvokeAsync(string url, object payload)
        {
            var result = await Web.WebInvokeAsync(url, HttpMethod.Post, payload);

            return await result.Content.ReadAsStringAsync();
        }



        public static async Task<HttpResponseMessage> WebInvokeAsync(string url, HttpMethod method = null, object payload = null)
        {

            // Callers pass relative paths, so base B with "odata/SyncNewItem" becomes
            // "B/odata/SyncNewItem".
            url = $"{App<Settings>.Instance.MtUrl}/{url}";

            var request = new HttpRequestMessage(method ?? HttpMethod.Get, url);

            request.CreateAuthenticationHeader(App<Settings>.Instance.CertificateId, App<Settings>.Instance.PublicKey);



            // Only POST gets a body. The payload is serialized to a JSON string, and that string
            // becomes the value property, giving {"value":"{...}"}.
            if (method == HttpMethod.Post)
            {
                var serializedData = Utils.SerializeToStringJson(payload);

                request.Content = new StringContent(Utils.SerializeToStringJson(new
                {
                    value = serializedData
                }), Encoding.UTF8, "application/json");

            }


            var response = await Client.SendAsync(request);


            // The exception carries the status, the response text and the original payload.
            if (!response.IsSuccessStatusCode)
                throw new BusinessWebException(response.StatusCode, await response.Content.ReadAsStringAsync(), payload);

            return response;
        }
    }
}
