// Stand-in: a small replacement for the CTrue.FsConnect library's FsConnect class. The simulator behind it is a
// JSON state file that a person writes (see the README): { "objectId": { "VariableName": value, ... }, ... }.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace CTrue.FsConnect
{
    public class FsConnect
    {
        private const double EarthRadiusMeters = 6371000;

        private readonly Dictionary<int, Type> _definitions = new Dictionary<int, Type>();
        private readonly Dictionary<Enum, string> _simEvents = new Dictionary<Enum, string>();
        // Automatic definition ids start above the ones that callers name themselves.
        private int _nextDefinitionId = 1000;
        private string _statePath;

        public bool Connected { get; private set; }

        public event EventHandler<FsDataReceivedEventArgs> FsDataReceived;

        /// <summary>
        /// Connects to the simulator stand-in: the state file named by FSCONNECT_STATE, else simstate.json in the
        /// working directory. Throws when it is missing, as when the simulator isn't running.
        /// </summary>
        public void Connect(string applicationName, string hostName, int port, SimConnectProtocol protocol)
        {
            string path = Environment.GetEnvironmentVariable("FSCONNECT_STATE") ?? "simstate.json";
            if (!File.Exists(path))
                throw new InvalidOperationException($"Simulator not running: state file '{Path.GetFullPath(path)}' not found.");

            _statePath = path;
            Connected = true;
        }

        public int RegisterDataDefinition<T>() where T : struct
        {
            return Register(typeof(T), _nextDefinitionId++);
        }

        public int RegisterDataDefinition<T>(Enum definitionId) where T : struct
        {
            return Register(typeof(T), Convert.ToInt32(definitionId));
        }

        private int Register(Type type, int definitionId)
        {
            _definitions[definitionId] = type;
            return definitionId;
        }

        public void MapClientEventToSimEvent(Enum groupId, Enum eventId, FsEventNameId eventNameId)
        {
            _simEvents[eventId] = ((int)eventNameId).ToString();
        }

        public void MapClientEventToSimEvent(Enum groupId, Enum eventId, string eventName)
        {
            _simEvents[eventId] = eventName;
        }

        public void TransmitClientEvent(Enum eventId, uint data, Enum groupId)
        {
            _simEvents.TryGetValue(eventId, out string simEvent);
            Console.WriteLine($"[Simulator] received sim event {simEvent ?? "(unmapped)"} with data {data}");
        }

        /// <summary>
        /// Reads the state file anew and raises FsDataReceived once for each matching object: the user's aircraft,
        /// or every aircraft within radius metres of it.
        /// </summary>
        public void RequestData(int requestId, int definitionId, int radius, FsConnectSimobjectType type)
        {
            var objects = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(_statePath));
            var user = objects.FirstOrDefault(o => o.Value.TryGetValue("IsUserSim", out var v) && v.GetBoolean());
            if (user.Value == null)
                return;

            foreach (var obj in objects)
            {
                bool matches = type == FsConnectSimobjectType.User
                    ? obj.Key == user.Key
                    : Distance(user.Value, obj.Value) <= radius;
                if (!matches)
                    continue;

                FsDataReceived?.Invoke(this, new FsDataReceivedEventArgs
                {
                    RequestId = requestId,
                    ObjectID = uint.Parse(obj.Key),
                    Data = new List<object> { Fill(_definitions[definitionId], obj.Value) }
                });
            }
        }

        private static object Fill(Type type, Dictionary<string, JsonElement> vars)
        {
            object data = Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields())
            {
                var simVar = field.GetCustomAttribute<SimVarAttribute>();
                string name = simVar == null ? field.Name : simVar.Name ?? simVar.NameId.ToString();
                if (vars.TryGetValue(name, out var value))
                    field.SetValue(data, JsonSerializer.Deserialize(value.GetRawText(), field.FieldType));
            }
            return data;
        }

        /// <summary>Great-circle distance in metres between two objects' PlaneLatitude and PlaneLongitude.</summary>
        private static double Distance(Dictionary<string, JsonElement> a, Dictionary<string, JsonElement> b)
        {
            double lat1 = ToRadians(a["PlaneLatitude"]), lat2 = ToRadians(b["PlaneLatitude"]);
            double dLat = lat2 - lat1, dLon = ToRadians(b["PlaneLongitude"]) - ToRadians(a["PlaneLongitude"]);
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusMeters * Math.Asin(Math.Sqrt(h));
        }

        private static double ToRadians(JsonElement degrees) => degrees.GetDouble() * Math.PI / 180;
    }
}
