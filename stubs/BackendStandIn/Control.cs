// Stand-in for the agent's backend servers, for running the agent on this machine; not the real service.
// Control surface for a person at this machine: queue actions, push realtime events, read what the agent sent.
using System.Text.Json.Nodes;

namespace BackendStandIn;

public static class Control
{
    private const string Help = """
        Backend stand-in control surface (JSON in and out):
          GET  /_control                       this text
          POST /_control/actions               {"name":"ForceSync|RunScript|Reboot|update_available","parameters":{...},"device_uuid":"(optional)"}
          GET  /_control/actions               queued / dispatched / completed actions, with the results the agent reported
          POST /_control/push                  {"event":"sync","payload":{...},"device_uuid":"(optional: else every joined device)"}
          GET  /_control/realtime              websocket connections, joined topics, heartbeat count, frames both ways
          GET  /_control/devices               devices with their active/uninstalled state (answered by check_active)
          POST /_control/devices/{uuid}        {"active":false,"uninstalled":true}
          GET  /_control/tickets               tickets created, with their comments and timer entries
          GET  /_control/files                 uploaded files (served at /files/{id}/{name})
          GET  /_control/received              counts of what was received, per kind
          GET  /_control/received/{kind}       the bodies of one kind (system_info, alerts, log_dumps, ...)

        """;

    public static void MapControl(this WebApplication app, Store store, PhoenixHub phoenix)
    {
        app.MapGet("/_control", () => Results.Text(Help));

        app.MapPost("/_control/actions", (HttpContext ctx) =>
        {
            var body = Http.Body(ctx);
            var name = (string?)body?["name"];
            if (name is null || !Store.ActionNames.Contains(name))
                return Results.BadRequest(new { error = "name must be one of " + string.Join(", ", Store.ActionNames) });
            var id = store.QueueAction(name, body?["parameters"], (string?)body?["device_uuid"]);
            return Results.Json(new { id, name });
        });
        app.MapGet("/_control/actions", () => Json(store.Actions()));

        app.MapPost("/_control/push", async (HttpContext ctx) =>
        {
            var body = Http.Body(ctx);
            var ev = (string?)body?["event"];
            if (string.IsNullOrEmpty(ev)) return Results.BadRequest(new { error = "event is required" });
            var (@ref, topics) = await phoenix.Push((string?)body?["device_uuid"], ev, body?["payload"]);
            return Results.Json(new { @ref, sent_to = topics });
        });
        app.MapGet("/_control/realtime", () => Json(phoenix.State()));

        app.MapGet("/_control/devices", () => Json(store.Devices()));
        app.MapPost("/_control/devices/{uuid}", (HttpContext ctx, string uuid) =>
        {
            var body = Http.Body(ctx);
            store.SetStatus(uuid, (bool?)body?["active"], (bool?)body?["uninstalled"]);
            return Json(store.Devices());
        });

        app.MapGet("/_control/tickets", () => Json(store.Tickets()));
        app.MapGet("/_control/files", () => Json(store.Files()));
        app.MapGet("/_control/received", () => Json(store.ReceivedCounts()));
        app.MapGet("/_control/received/{kind}", (string kind) => Json(store.Received(kind)));
    }

    private static IResult Json(string json) => Results.Text(json, "application/json");
}
