using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using ServerLogic.DashboardService;

namespace DashboardServer
{
    /// <summary>
    /// The dashboard service of one dashboard site. Every call is appended as one JSON line to
    /// keepalive.jsonl, data.jsonl or alarms.jsonl in the data folder; the graphs handed out by
    /// GetConfiguration are read from configuration.json there (an array of ServerConfiguration;
    /// none while the file is missing). A keep-alive answers ConfigUpdated, with the file's time,
    /// when configuration.json was written after the configuration time the server sent.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any)]
    public class DashboardService : ServerLogic.DashboardService.DashboardService
    {
        /// <summary>
        /// The editable file of the graphs configured for the servers.
        /// </summary>
        public const string CONFIGURATION_FILE = "configuration.json";

        private readonly string m_folder;
        private readonly object m_writeLock = new object();
        private readonly JsonSerializerSettings m_settings = new JsonSerializerSettings { Converters = { new StringEnumConverter() }, DateFormatString = "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK" };

        public DashboardService(string folder)
        {
            m_folder = folder;
        }

        /// <summary>
        /// Records the keep-alive. A call without connection key is unauthorized; otherwise the
        /// answer is ConfigUpdated with the configuration file's time when that file is newer
        /// than the server's timestamp, else Connected with the server's timestamp.
        /// </summary>
        public KeepAliveResponse KeepAlive(KeepAliveRequest request)
        {
            ConnectionStatus status;
            DateTime timestamp = request.timestamp;
            DateTime configTime;
            if (String.IsNullOrEmpty(request.connKey))
            {
                status = ConnectionStatus.Unauthorized;
            }
            else if (TryGetConfigurationTime(out configTime) && configTime > AsUtc(request.timestamp))
            {
                status = ConnectionStatus.ConfigUpdated;
                timestamp = configTime;
            }
            else
            {
                status = ConnectionStatus.Connected;
            }

            Append("keepalive.jsonl", "KeepAlive", request.serverName, new JObject(
                new JProperty("siteId", request.liceseSiteId),
                new JProperty("timestamp", JToken.FromObject(request.timestamp, JsonSerializer.Create(m_settings))),
                new JProperty("connKey", request.connKey),
                new JProperty("status", request.status.ToString()),
                new JProperty("serverParams", ToJson(request.serverParams)),
                new JProperty("answer", status.ToString())));
            return new KeepAliveResponse(timestamp, status);
        }

        /// <summary>
        /// The graphs of configuration.json (the same for every server); none while it is missing.
        /// </summary>
        public ServerConfiguration[] GetConfiguration(string serverName)
        {
            string path = Path.Combine(m_folder, CONFIGURATION_FILE);
            ServerConfiguration[] configuration = File.Exists(path)
                ? JsonConvert.DeserializeObject<ServerConfiguration[]>(File.ReadAllText(path), m_settings) ?? new ServerConfiguration[0]
                : new ServerConfiguration[0];
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " GetConfiguration: " + serverName + ", " + configuration.Length + " graphs");
            return configuration;
        }

        /// <summary>
        /// Records the alarms and answers the ids of all of them as received.
        /// </summary>
        public int[] AlarmUpdates(string serverName, DashboardAlarm[] serverAlarm)
        {
            DashboardAlarm[] alarms = serverAlarm ?? new DashboardAlarm[0];
            Append("alarms.jsonl", "AlarmUpdates", serverName, new JObject(new JProperty("alarms", ToJson(alarms))));
            return alarms.Select(a => a.Id).ToArray();
        }

        /// <summary>
        /// Records the graph data and answers that it was taken.
        /// </summary>
        public bool DataUpdates(string serverName, CollectionSeries[] dataStatisticList)
        {
            CollectionSeries[] series = dataStatisticList ?? new CollectionSeries[0];
            Append("data.jsonl", "DataUpdates", serverName, new JObject(new JProperty("series", ToJson(series))));
            return true;
        }

        public Task<KeepAliveResponse> KeepAliveAsync(KeepAliveRequest request) { return Task.FromResult(KeepAlive(request)); }
        public Task<ServerConfiguration[]> GetConfigurationAsync(string serverName) { return Task.FromResult(GetConfiguration(serverName)); }
        public Task<int[]> AlarmUpdatesAsync(string serverName, DashboardAlarm[] serverAlarm) { return Task.FromResult(AlarmUpdates(serverName, serverAlarm)); }
        public Task<bool> DataUpdatesAsync(string serverName, CollectionSeries[] dataStatisticList) { return Task.FromResult(DataUpdates(serverName, dataStatisticList)); }

        /// <summary>
        /// The time configuration.json was last written, in whole seconds (UTC), so that it survives
        /// the round trip through the server's database unchanged.
        /// </summary>
        private bool TryGetConfigurationTime(out DateTime configTime)
        {
            string path = Path.Combine(m_folder, CONFIGURATION_FILE);
            configTime = DateTime.MinValue;
            if (!File.Exists(path))
            {
                return false;
            }
            DateTime written = File.GetLastWriteTimeUtc(path);
            configTime = new DateTime(written.Ticks - written.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            return true;
        }

        private static DateTime AsUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }

        private JToken ToJson(object value)
        {
            return value == null ? JValue.CreateNull() : JToken.FromObject(value, JsonSerializer.Create(m_settings));
        }

        private void Append(string fileName, string operation, string serverName, JObject details)
        {
            JObject line = new JObject(
                new JProperty("received", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK")),
                new JProperty("operation", operation),
                new JProperty("serverName", serverName));
            line.Merge(details);
            lock (m_writeLock)
            {
                File.AppendAllText(Path.Combine(m_folder, fileName), line.ToString(Formatting.None) + Environment.NewLine);
            }
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + operation + ": " + serverName + " -> " + fileName);
        }
    }
}
