// Stand-in for the web service at MtUrl: serves the four calls that src/ makes and keeps
// items and orders in memory.
using Foundry.IntegrationGateway.Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TrueCommerce.DataHub.Models;

namespace MtServer
{
    public static class Server
    {
        public static List<Item> Items { get; } = new List<Item>();
        public static List<Fulfillment> Orders { get; } = new List<Fulfillment>();

        static void Main(string[] args) => Start(args.FirstOrDefault() ?? "http://127.0.0.1:5080").WaitForShutdown();

        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            app.Urls.Add(url);

            app.MapGet("/odata/ItemCollection", (HttpRequest request) =>
            {
                // ProductCode eq '<literal>', where '' stands for ' and a lone ' is a syntax error
                var match = Regex.Match(request.Query["$filter"].ToString(), "^ProductCode eq '((?:[^']|'')*)'$");
                if (!match.Success)
                    return Results.BadRequest();
                var code = match.Groups[1].Value.Replace("''", "'");
                return Json(new { value = Items.Where(i => i.ProductCode == code) });
            });

            app.MapGet("/odata/ItemInstanceCollection", (HttpRequest request) =>
            {
                var id = int.Parse(request.Query["$filter"].ToString().Substring("Id eq ".Length));
                return Json(new { value = Items.SelectMany(i => i.ItemInstances ?? new List<ItemInstance>()).Where(c => c?.Id == id) });
            });

            app.MapPost("/odata/SyncNewItem", async (HttpRequest request) =>
            {
                var item = await Body<Item>(request);
                Items.RemoveAll(i => i.ProductCode == item.ProductCode);
                Items.Add(item);
                return Json(item);
            });

            app.MapPost("/odata/SyncNewOrder", async (HttpRequest request) =>
            {
                var order = await Body<Fulfillment>(request);
                Orders.Add(order);
                System.Console.WriteLine(Utils.SerializeToStringJson(order));
                return Json(order);
            });

            app.Start();
            return app;
        }

        /// <summary>
        /// The body is {"value": "<the object as a JSON string>"}.
        /// </summary>
        static async Task<T> Body<T>(HttpRequest request) => Utils.DeseSerializeFromJson<T>(
            Utils.DeseSerializeFromJObject<string>(await new StreamReader(request.Body).ReadToEndAsync(), "value"), true);

        static IResult Json(object value) => Results.Text(Utils.SerializeToStringJson(value), "application/json");
    }
}
