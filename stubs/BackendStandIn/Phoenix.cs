// Stand-in for the agent's backend servers, for running the agent on this machine; not the real service.
// The realtime socket at {FreebirdUrl}/websocket?token=<device uuid>, speaking what PhoenixChannel speaks:
// Phoenix v1 JSON objects {"topic","event","payload","ref"}. Answers phx_join, phx_leave, heartbeat and every other
// frame that carries a ref with {"status":"ok","response":{}}; pushes events to joined "device:<uuid>" topics.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace BackendStandIn;

public class PhoenixHub
{
    private class Conn
    {
        public int Id;
        public string Token = "";
        public WebSocket Socket = null!;
        public readonly SemaphoreSlim SendLock = new(1, 1);
        public readonly HashSet<string> Topics = new();
    }

    private readonly object _lock = new();
    private readonly List<Conn> _conns = new();
    private readonly List<JsonObject> _frames = new();
    private int _nextConn = 1;
    private long _nextPush = 1, _heartbeats;

    public async Task Handle(HttpContext ctx)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = 400;
            await ctx.Response.WriteAsync("websocket upgrade expected");
            return;
        }

        using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
        var conn = new Conn { Socket = socket, Token = ctx.Request.Query["token"].ToString() };
        lock (_lock) { conn.Id = _nextConn++; _conns.Add(conn); }
        Console.WriteLine($"  WS#{conn.Id} open, token={conn.Token}");

        var buffer = new byte[8192];
        using var message = new MemoryStream();
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var r = await socket.ReceiveAsync(buffer, ctx.RequestAborted);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                message.SetLength(0);
                await OnFrame(conn, text);
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException)
        {
        }
        finally
        {
            lock (_lock) _conns.Remove(conn);
            Console.WriteLine($"  WS#{conn.Id} closed");
        }
    }

    private async Task OnFrame(Conn conn, string text)
    {
        JsonObject? frame = null;
        try { frame = JsonNode.Parse(text) as JsonObject; } catch { }
        if (frame is null)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} WS#{conn.Id} <- not a Phoenix v1 object: {Http.Summary(text)}");
            return;
        }

        var topic = (string?)frame["topic"] ?? "";
        var ev = (string?)frame["event"] ?? "";
        var @ref = frame["ref"] is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} WS#{conn.Id} <- {ev} {topic} ref={@ref} {Http.Summary(frame["payload"]?.ToJsonString() ?? "")}");

        lock (_lock)
        {
            if (ev == "heartbeat") _heartbeats++;
            else _frames.Add(new JsonObject
            {
                ["at"] = DateTime.UtcNow.ToString("o"), ["direction"] = "from_device", ["conn"] = conn.Id,
                ["topic"] = topic, ["event"] = ev, ["ref"] = @ref, ["payload"] = frame["payload"]?.DeepClone(),
            });
            // Any join is accepted and answered ok without looking at the token or topic, whereas
            // a Phoenix server runs the channel's join and can reply with an error status; frames
            // for topics never joined also get ok here, where Phoenix replies with an "unmatched
            // topic" error.
            if (ev == "phx_join") conn.Topics.Add(topic);
            if (ev == "phx_leave") conn.Topics.Remove(topic);
        }

        // The agent waits for a reply to the join and to each heartbeat (same ref); other frames it sends are
        // answered too, which settles the reply it registers for every frame.
        if (!string.IsNullOrEmpty(@ref))
            await Send(conn, new JsonObject
            {
                ["topic"] = topic, ["event"] = "phx_reply", ["ref"] = @ref,
                ["payload"] = new JsonObject { ["status"] = "ok", ["response"] = new JsonObject() },
            });
    }

    private static async Task Send(Conn conn, JsonObject frame)
    {
        var bytes = Encoding.UTF8.GetBytes(frame.ToJsonString());
        await conn.SendLock.WaitAsync();
        try { await conn.Socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); }
        finally { conn.SendLock.Release(); }
    }

    /// <summary>Sends the event to "device:&lt;uuid&gt;" (or, without a uuid, to every joined device topic).
    /// The frame's ref is "push-N"; a handler that answers with the incoming ref reuses it.</summary>
    public async Task<(string Ref, List<string> Topics)> Push(string? deviceUuid, string ev, JsonNode? payload)
    {
        List<(Conn Conn, string Topic)> targets;
        string @ref;
        lock (_lock)
        {
            // Each push gets its own "push-N" ref, while a Phoenix server sends channel pushes
            // with a null ref.
            @ref = "push-" + _nextPush++;
            targets = _conns.SelectMany(c => c.Topics.Select(t => (c, t)))
                .Where(x => deviceUuid is null ? x.t.StartsWith("device:") : x.t == "device:" + deviceUuid).ToList();
            foreach (var (_, topic) in targets)
                _frames.Add(new JsonObject
                {
                    ["at"] = DateTime.UtcNow.ToString("o"), ["direction"] = "to_device", ["topic"] = topic, ["event"] = ev,
                    ["ref"] = @ref, ["payload"] = payload?.DeepClone(),
                });
        }
        foreach (var (conn, topic) in targets)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} WS#{conn.Id} -> {ev} {topic} ref={@ref}");
            try { await Send(conn, new JsonObject { ["topic"] = topic, ["event"] = ev, ["payload"] = payload?.DeepClone() ?? new JsonObject(), ["ref"] = @ref }); }
            catch (Exception e) { Console.WriteLine($"  WS#{conn.Id} push failed: {e.Message}"); }
        }
        return (@ref, targets.Select(t => t.Topic).ToList());
    }

    public string State()
    {
        lock (_lock)
            return new JsonObject
            {
                ["connections"] = new JsonArray(_conns.Select(c => (JsonNode?)new JsonObject
                    { ["id"] = c.Id, ["token"] = c.Token, ["topics"] = new JsonArray(c.Topics.Select(t => (JsonNode?)t).ToArray()) }).ToArray()),
                ["heartbeats"] = _heartbeats,
                ["frames"] = new JsonArray(_frames.Select(f => (JsonNode?)f.DeepClone()).ToArray()),
            }.ToJsonString();
    }
}
