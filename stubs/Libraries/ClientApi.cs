// Stand-in for the outside library's signing in: it only names the certificate and key.
using System.Net.Http;

namespace Foundry.IntegrationGateway.Common.ClientApi
{
    public static class AuthenticationExtensions
    {
        public static void CreateAuthenticationHeader(this HttpRequestMessage request, string certificateId, string publicKey) =>
            request.Headers.TryAddWithoutValidation("Authorization", $"Certificate {certificateId}:{publicKey}");
    }
}
