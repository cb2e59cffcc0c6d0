// Stand-in for the agent's backend servers, for running the agent on this machine; not the real service.
// In-memory state: devices, queued actions, tickets, uploaded files and everything the agent sent.
using System.Text.Json.Nodes;

namespace BackendStandIn;

public class Store
{
    public static readonly string[] ActionNames = ["update_available", "ForceSync", "RunScript", "Reboot"];

    private readonly object _lock = new();
    private long _nextAction = 1, _nextTicket = 1, _nextAlert = 1, _nextDevice = 1, _nextPolicy = 100, _nextFile = 1;
    private readonly Dictionary<string, JsonObject> _devices = new();
    private readonly List<JsonObject> _actions = new();
    private readonly List<JsonObject> _tickets = new();
    private readonly Dictionary<string, long> _policies = new();
    private readonly Dictionary<long, (string Name, string Type, byte[] Data)> _files = new();
    private readonly Dictionary<string, List<JsonObject>> _received = new();

    private static string Now() => DateTime.UtcNow.ToString("o");

    /// <summary>Keeps what the agent sent under a kind (tickets, alerts, system_info, …).</summary>
    public void Record(string kind, string host, JsonNode? body)
    {
        lock (_lock)
        {
            if (!_received.TryGetValue(kind, out var list)) _received[kind] = list = new();
            list.Add(new JsonObject { ["at"] = Now(), ["host"] = host, ["body"] = body?.DeepClone() });
        }
    }

    public string ReceivedCounts()
    {
        lock (_lock) return new JsonObject(_received.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode?)kv.Value.Count))).ToJsonString();
    }

    public string Received(string kind)
    {
        lock (_lock) return new JsonArray((_received.GetValueOrDefault(kind) ?? new()).Select(e => (JsonNode?)e.DeepClone()).ToArray()).ToJsonString();
    }

    // ---- devices ----

    public (string Uuid, long Id) CreateDevice(JsonNode? request)
    {
        lock (_lock)
        {
            var uuid = Guid.NewGuid().ToString();
            var id = _nextDevice++;
            _devices[uuid] = new JsonObject
            {
                ["id"] = id, ["uuid"] = uuid, ["active"] = true, ["uninstalled"] = false, ["created_at"] = Now(),
                ["computer_uuid"] = (string?)request?["device"]?["computer_uuid"] ?? Guid.NewGuid().ToString(),
                ["customer_name"] = request?["customer_name"]?.DeepClone(),
                ["policy_id"] = request?["device"]?["policy_id"]?.DeepClone(),
            };
            return (uuid, id);
        }
    }

    /// <summary>A UUID first seen in a request (e.g. after a restart of the stand-in) counts as an active device,
    /// so the agent never uninstalls itself because the stand-in forgot it.</summary>
    private JsonObject Device(string uuid)
    {
        if (!_devices.TryGetValue(uuid, out var d))
            _devices[uuid] = d = new JsonObject { ["uuid"] = uuid, ["active"] = true, ["uninstalled"] = false, ["created_at"] = null };
        return d;
    }

    public (bool Active, bool Uninstalled) Status(string uuid)
    {
        lock (_lock)
        {
            var d = Device(uuid);
            return (d["active"]!.GetValue<bool>(), d["uninstalled"]!.GetValue<bool>());
        }
    }

    public string? ComputerUuid(string uuid)
    {
        lock (_lock) return (string?)Device(uuid)["computer_uuid"];
    }

    public void SetStatus(string uuid, bool? active, bool? uninstalled)
    {
        lock (_lock)
        {
            var d = Device(uuid);
            if (active is not null) d["active"] = active;
            if (uninstalled is not null) d["uninstalled"] = uninstalled;
        }
    }

    public string Devices()
    {
        lock (_lock) return new JsonArray(_devices.Values.Select(d => (JsonNode?)d.DeepClone()).ToArray()).ToJsonString();
    }

    // ---- action queue ----

    public long QueueAction(string name, JsonNode? parameters, string? deviceUuid)
    {
        lock (_lock)
        {
            var id = _nextAction++;
            _actions.Add(new JsonObject
            {
                ["id"] = id, ["name"] = name, ["parameters"] = parameters?.DeepClone() ?? new JsonObject(),
                ["device_uuid"] = deviceUuid, ["state"] = "queued", ["queued_at"] = Now(),
            });
            return id;
        }
    }

    /// <summary>One PUT both reports the finished action (id + result) and asks for the next one. Each action is
    /// handed out once; an empty queue answers id 0, which ends the agent's cycle.</summary>
    public JsonObject NextAction(string? deviceUuid, long? completedId, JsonNode? result)
    {
        lock (_lock)
        {
            if (completedId is > 0 && _actions.FirstOrDefault(a => a["id"]!.GetValue<long>() == completedId) is { } done)
            {
                done["state"] = "completed";
                done["completed_at"] = Now();
                done["result"] = result?.DeepClone();
            }
            var next = _actions.FirstOrDefault(a => (string?)a["state"] == "queued"
                && (a["device_uuid"] is null || (string?)a["device_uuid"] == deviceUuid));
            if (next is null) return new JsonObject { ["id"] = 0 };
            next["state"] = "dispatched";
            next["dispatched_at"] = Now();
            next["dispatched_to"] = deviceUuid;
            return new JsonObject { ["id"] = next["id"]!.DeepClone(), ["name"] = next["name"]!.DeepClone(), ["parameters"] = next["parameters"]!.DeepClone() };
        }
    }

    public string Actions()
    {
        lock (_lock) return new JsonArray(_actions.Select(a => (JsonNode?)a.DeepClone()).ToArray()).ToJsonString();
    }

    // ---- tickets ----

    public JsonObject CreateTicket(JsonNode? request)
    {
        lock (_lock)
        {
            var n = _nextTicket++;
            var ticket = new JsonObject
            {
                ["id"] = 5000 + n, ["number"] = n, ["created_at"] = Now(),
                ["subject"] = (string?)request?["subject"] ?? "", ["problem_type"] = (string?)request?["problem_type"] ?? "",
                ["status"] = (string?)request?["status"] ?? "New",
            };
            _tickets.Add(new JsonObject { ["ticket"] = ticket.DeepClone(), ["request"] = request?.DeepClone(), ["comments"] = new JsonArray(), ["timer_entries"] = new JsonArray() });
            return ticket;
        }
    }

    /// <summary>Adds to a ticket found by id or number; false when there is none.</summary>
    public bool UpdateTicket(string idOrNumber, string? listName, JsonNode? body)
    {
        lock (_lock)
        {
            var t = _tickets.FirstOrDefault(t => t["ticket"]!["id"]!.ToString() == idOrNumber || t["ticket"]!["number"]!.ToString() == idOrNumber);
            if (t is null) return false;
            if (listName is not null) t[listName]!.AsArray().Add(body?.DeepClone());
            else if ((string?)body?["status"] is { Length: > 0 } status) t["ticket"]!["status"] = status;
            return true;
        }
    }

    public string Tickets()
    {
        lock (_lock) return new JsonArray(_tickets.Select(t => (JsonNode?)t.DeepClone()).ToArray()).ToJsonString();
    }

    // ---- alerts, policies, files ----

    public long NextAlertId() { lock (_lock) return _nextAlert++; }

    public long PolicyId(string customerId, string folderId)
    {
        lock (_lock)
        {
            var key = customerId + "/" + folderId;
            if (!_policies.TryGetValue(key, out var id)) _policies[key] = id = _nextPolicy++;
            return id;
        }
    }

    public long AddFile(string name, string type, byte[] data)
    {
        lock (_lock)
        {
            var id = _nextFile++;
            _files[id] = (name, type, data);
            return id;
        }
    }

    public (string Name, string Type, byte[] Data)? GetFile(long id)
    {
        lock (_lock) return _files.TryGetValue(id, out var f) ? f : null;
    }

    public string Files()
    {
        lock (_lock) return new JsonArray(_files.Select(f => (JsonNode?)new JsonObject { ["id"] = f.Key, ["filename"] = f.Value.Name, ["type"] = f.Value.Type, ["size"] = f.Value.Data.Length }).ToArray()).ToJsonString();
    }
}
