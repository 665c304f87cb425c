// Stand-in for the outside integration library that src/ imports: settings, service start,
// a folder in place of the message queue, JSON helpers and its exceptions.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Foundry.IntegrationGateway.Common
{
    /// <summary>
    /// One settings object per type, read from appsettings.json beside the program.
    /// </summary>
    public static class App<T>
    {
        static readonly Lazy<T> _instance = new Lazy<T>(() => JsonConvert.DeserializeObject<T>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))));

        public static T Instance => _instance.Value;
    }

    public abstract class Starter
    {
        public TimeSpan LifeSpan { get; set; }

        protected abstract void Initialize(string[] args = null);

        protected abstract void Stop();

        public static void Start<T>(string[] args) where T : Starter, new()
        {
            Starter starter = new T();
            starter.Initialize(args);
            Thread.Sleep(starter.LifeSpan);
            starter.Stop();
        }

        public static void ReportConsole(string message) => Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}");
    }

    public class AuthSettings
    {
        public string CertificateId { get; set; }
        public string PublicKey { get; set; }
        public TimeSpan LifeSpan { get; set; }

        public IDictionary<string, string> EnrichInbound(IDictionary<string, string> tags, string payload) =>
            new Dictionary<string, string>(tags) { ["CertificateId"] = CertificateId, ["Length"] = $"{payload.Length}" };
    }

    public class MqSettings
    {
        public string EndPoint { get; set; }

        public MqReader CreateFromEndPoint() => new MqReader(Directory.CreateDirectory(EndPoint).FullName);
    }

    public enum AknowledgeStatus
    {
        ACK,
        NACK
    }

    /// <summary>
    /// Reads each *.json file of a folder as one message: deleted on ACK, renamed to *.nack otherwise.
    /// </summary>
    public class MqReader : IDisposable
    {
        readonly string _folder;
        readonly CancellationTokenSource _stop = new CancellationTokenSource();
        Task _loop;

        public MqReader(string folder) => _folder = folder;

        public IDictionary<string, string> Tags { get; private set; }

        public void ReadFromAsync(Func<byte[], Task<AknowledgeStatus>> handler)
        {
            _loop = Task.Run(async () =>
            {
                do
                {
                    foreach (var file in Directory.GetFiles(_folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        Tags = new Dictionary<string, string> { ["MessageId"] = Path.GetFileName(file) };
                        var status = AknowledgeStatus.NACK;
                        try
                        {
                            status = await handler(File.ReadAllBytes(file));
                        }
                        catch (Exception e)
                        {
                            Starter.ReportConsole(e.Message);
                        }

                        if (status == AknowledgeStatus.ACK)
                            File.Delete(file);
                        else
                            File.Move(file, Path.ChangeExtension(file, ".nack"), true);
                    }
                }
                while (!_stop.Token.WaitHandle.WaitOne(500));
            });
        }

        public void WriteTags(IDictionary<string, string> tags)
        {
            Tags = tags;
            Starter.ReportConsole(string.Join(", ", tags.Select(t => $"{t.Key}={t.Value}")));
        }

        public void Dispose()
        {
            _stop.Cancel();
            _loop?.Wait();
        }
    }

    public static class Utils
    {
        public static T DeseSerializeFromJson<T>(string json, bool ignoreMissingMembers) =>
            JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings
            {
                MissingMemberHandling = ignoreMissingMembers ? MissingMemberHandling.Ignore : MissingMemberHandling.Error
            });

        public static T DeseSerializeFromJObject<T>(string json, string root = null)
        {
            var token = JToken.Parse(json);
            return (root == null ? token : token[root]).ToObject<T>();
        }

        public static string SerializeToStringJson(object value) => JsonConvert.SerializeObject(value);
    }

    public class BusinessException : Exception
    {
        public BusinessException(string message) : base(message)
        {
        }
    }

    public class BusinessWebException : BusinessException
    {
        public BusinessWebException(HttpStatusCode statusCode, string content, object payload)
            : base($"{(int)statusCode} {statusCode}: {content}")
        {
        }
    }
}
