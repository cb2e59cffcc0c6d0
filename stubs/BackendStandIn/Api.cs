// Stand-in for the agent's backend servers, for running the agent on this machine; not the real service.
// The endpoints the agent calls: device API (ApiUrl), tenant API (https://{shop subdomain}.{ApiUrl host minus
// its first label}), admin API (AuthUrl), file pusher (FilePusherUrl) with served uploads, log dumper (LogDumperUrl).
using System.Text.Json.Nodes;

namespace BackendStandIn;

public static class Api
{
    public static void MapBackend(this WebApplication app, Store store, string optionsPath)
    {
        // ---- device API (JalmetecApi, device parts of RentabexTenantApi) ----

        app.MapGet("/device_api/sync_device", (HttpContext ctx) =>
        {
            var uuid = ctx.Request.Query["device_uuid"].ToString();
            JsonNode? options;
            try { options = JsonNode.Parse(File.ReadAllText(optionsPath)); }
            catch (Exception e) { return Results.Problem($"cannot read device options {optionsPath}: {e.Message}"); }
            // The file is re-read on every call, so edits apply at the agent's next sync.
            if (options?["device"] is JsonObject device)
            {
                device["uuid"] = uuid;
                device["active"] = store.Status(uuid).Active;
                device["computer_uuid"] = store.ComputerUuid(uuid);
            }
            return Results.Text(options?.ToJsonString() ?? "{}", "application/json");
        });

        app.MapPost("/device_api/device", (HttpContext ctx) =>
        {
            var body = Http.Body(ctx);
            store.Record("device_created", Http.Host(ctx), body);
            var (uuid, id) = store.CreateDevice(body);
            Console.WriteLine($"  -> new device {uuid}");
            return Results.Json(new { id, uuid, device_uuid = uuid });
        });

        // Empty 200 bodies: the agent logs any content of these answers as unexpected.
        app.MapPut("/device_api/device", (HttpContext ctx) => Keep(store, "system_info", ctx));
        app.MapPost("/device_api/metric", (HttpContext ctx) => Keep(store, "metrics", ctx));
        app.MapPost("/device_api/script_output", (HttpContext ctx) => Keep(store, "script_output", ctx));
        app.MapPost("/device_api/rmm_alert", (HttpContext ctx) => Keep(store, "rmm_alerts", ctx));
        app.MapPost("/device_api/clear_alert", (HttpContext ctx) => Keep(store, "alerts_cleared", ctx));
        app.MapPost("/device_api/alert", (HttpContext ctx) =>
        {
            store.Record("alerts", Http.Host(ctx), Http.Body(ctx));
            return Results.Json(new { id = store.NextAlertId() });
        });

        app.MapGet("/device_api/check_active", (HttpContext ctx) =>
        {
            var (active, uninstalled) = store.Status(ctx.Request.Query["device_uuid"].ToString());
            return Results.Json(new { active, uninstalled });
        });

        app.MapPut("/device_api/device/action_queue", (HttpContext ctx) =>
        {
            var body = Http.Body(ctx);
            long? completed = Http.Long(body?["completed_action_id"]);
            if (completed is > 0) store.Record("action_results", Http.Host(ctx), body);
            var next = store.NextAction((string?)body?["device_uuid"], completed, body?["result"]);
            return Results.Text(next.ToJsonString(), "application/json");
        });

        // ---- tenant API (RentabexTenantApi), on the shop's host over TLS ----

        const string T = "/api/brinefen_device";
        app.MapPost(T + "/tickets", (HttpContext ctx) =>
        {
            var body = Http.Body(ctx);
            store.Record("tickets", Http.Host(ctx), body);
            var ticket = store.CreateTicket(body);
            Console.WriteLine($"  -> ticket id={ticket["id"]} number={ticket["number"]}");
            return Results.Text(new JsonObject { ["ticket"] = ticket }.ToJsonString(), "application/json");
        });
        app.MapPut(T + "/tickets/{idOrNumber}", (HttpContext ctx, string idOrNumber) => Ticket(store, ctx, idOrNumber, null, "ticket_updates"));
        app.MapPost(T + "/tickets/{idOrNumber}/add_comment", (HttpContext ctx, string idOrNumber) => Ticket(store, ctx, idOrNumber, "comments", "ticket_comments"));
        app.MapPost(T + "/tickets/{idOrNumber}/add_timer_entry", (HttpContext ctx, string idOrNumber) => Ticket(store, ctx, idOrNumber, "timer_entries", "ticket_timer_entries"));
        app.MapPost(T + "/rmm_alerts/log_activity", (HttpContext ctx) => Keep(store, "activity_logs", ctx));
        app.MapPost(T + "/rmm_alerts/clear_alert", (HttpContext ctx) => Keep(store, "rmm_alerts_cleared", ctx));
        app.MapPost(T + "/emails/send_adhoc_email", (HttpContext ctx) => Keep(store, "emails", ctx));
        app.MapPost(T + "/custom_fields/set_asset_field", (HttpContext ctx) => Keep(store, "asset_fields", ctx));
        app.MapPost(T + "/files/upload_file_from_url", (HttpContext ctx) => Keep(store, "uploaded_file_links", ctx));
        app.MapPost(T + "/remote_access/log_event", (HttpContext ctx) => Keep(store, "remote_access_events", ctx));
        app.MapPut(T + "/agent_public_key", (HttpContext ctx) => Keep(store, "public_keys", ctx));

        // ---- admin API (RentabexAdminApi): one policy id per (customer, folder) ----

        app.MapGet(T + "/installers/policy_id.json", (HttpContext ctx) =>
        {
            var id = store.PolicyId(ctx.Request.Query["customer_id"].ToString(), ctx.Request.Query["folder_id"].ToString());
            return Results.Json(new { policy_id = id });
        });

        // ---- file pusher (FilePusher): multipart field "fileUpload"; the answer's url is served below ----

        app.MapPost("/upload/{apiKey?}", async (HttpContext ctx) =>
        {
            if (!ctx.Request.HasFormContentType) return Results.BadRequest("multipart/form-data expected");
            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files["fileUpload"] ?? form.Files.FirstOrDefault();
            if (file is null) return Results.BadRequest("no file part (the agent sends \"fileUpload\")");
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            var type = string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType;
            var name = Path.GetFileName(file.FileName);
            var id = store.AddFile(name, type, ms.ToArray());
            var url = $"{ctx.Request.Scheme}://{ctx.Request.Host}/files/{id}/{Uri.EscapeDataString(name)}";
            store.Record("uploads", Http.Host(ctx), new JsonObject { ["filename"] = name, ["size"] = ms.Length, ["type"] = type, ["url"] = url });
            Console.WriteLine($"  -> stored {name} ({ms.Length} bytes) at {url}");
            return Results.Json(new { url, size = ms.Length, type, filename = name });
        });

        // Also where RunScript's required_files can point (FileDownloader reads Content-Disposition).
        app.MapGet("/files/{id:long}/{name}", (long id) =>
            store.GetFile(id) is { } f ? Results.File(f.Data, f.Type, f.Name) : Results.NotFound());

        // ---- log dumper (LogDumperBackendApiService): POSTs to LogDumperUrl as is ----

        app.MapPost("/log_dump", (HttpContext ctx) => Keep(store, "log_dumps", ctx));
    }

    private static IResult Keep(Store store, string kind, HttpContext ctx)
    {
        store.Record(kind, Http.Host(ctx), Http.Body(ctx));
        return Results.Ok();
    }

    private static IResult Ticket(Store store, HttpContext ctx, string idOrNumber, string? listName, string kind)
    {
        var body = Http.Body(ctx);
        store.Record(kind, Http.Host(ctx), new JsonObject { ["ticket"] = idOrNumber, ["body"] = body?.DeepClone() });
        return store.UpdateTicket(idOrNumber, listName, body) ? Results.Ok() : Results.NotFound($"no ticket {idOrNumber}");
    }
}
