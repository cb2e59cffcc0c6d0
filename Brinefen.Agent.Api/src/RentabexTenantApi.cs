/*
 * Sends device-scoped requests from the agent to the backend: activity logs, RMM alerts, tickets
 * and their comments and timer entries, emails, asset fields, file uploads, remote-access events,
 * alerts and the agent public key. Most methods post to a per-shop base URL from GetDirectApiUrl.
 * That URL is derived from the endpoint config host and the stored shop subdomain, then cached.
 * SendRmmAlert, CreateAlert and RemoveAlert post to the configured ApiUrl instead. Every request
 * body carries the device UUID from device config. Each public method catches exceptions, logs
 * them and returns a failed Result rather than throwing, so callers branch on IsFailure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using Brinefen.Agent.Api.Contracts;
using Brinefen.Agent.Api.Flurl;
using Flurl;
using Flurl.Http;
using Serilog;
using Brinefen.Agent.DataModels.Contracts.Monitoring;
using Brinefen.Agent.DataModels.Contracts.RmmAlert;
using Brinefen.Agent.DataModels.Contracts.Splashtop;
using Brinefen.Agent.DataModels.Contracts.Ticketing;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Monitoring;
using Brinefen.Agent.DataModels.Interfaces.Splashtop;
using Brinefen.Agent.DataModels.Interfaces.Ticketing;


namespace Brinefen.Agent.Api
{
    /// <summary>
    /// Keeps no state between calls apart from the cached direct URL. The injected config and
    /// storage objects are read on each call, so a DeviceUuid change after the URL is cached still
    /// reaches request bodies.
    /// </summary>
    public class RentabexTenantApi : IRentabexTenantApi
    {
        private readonly ILogger _logger;
        private readonly IDeviceConfig _deviceConfig;
        private readonly IEndpointConfig _endpointConfig;
        private readonly IStorageService _storageService;
        /// <summary>
        /// Holds the result of GetDirectApiUrl. It stays null until the first successful derivation
        /// and is then reused for the life of the instance, so later changes to the shop subdomain
        /// or endpoint URLs are not picked up.
        /// </summary>
        private string _directApiUrl;

        /// <summary>
        /// Stores the dependencies as given and reads nothing from them yet, so config and shop
        /// data can still be filled in after construction and before the first request.
        /// </summary>
        public RentabexTenantApi(
            ILogger logger,
            IDeviceConfig deviceConfig,
            IEndpointConfig endpointConfig,
            IStorageService storageService)
        {
            _logger = logger;
            _deviceConfig = deviceConfig;
            _endpointConfig = endpointConfig;
            _storageService = storageService;
        }

        /// <summary>
        /// Posts an activity record for this device to the shop's direct URL. The returned Result
        /// succeeds whenever nothing throws. Whether the status was exactly 200 is carried as its
        /// boolean value, so a 201 still yields success holding false, and callers must read the
        /// value to learn the status outcome.
        /// </summary>
        public async Task<IResult> PostActivityLog(string activityType, string eventName, string message, CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure)
                    return Result.Failure(urlResult.Error);

                var request = new PostActivityLogRequest
                {
                    Uuid = _deviceConfig.DeviceUuid,
                    Message = message,
                    ActivityType = activityType,
                    Event = eventName
                };

                // Flurl joins path segments with a single separator whether or not the segment has
                // a leading slash, so this path and the slash-less ones in other methods form URLs
                // the same way.
                var response = await urlResult.Value
                    .AppendPathSegment("/api/brinefen_device/rmm_alerts/log_activity")
                    .ConfigureBrinefenFlurl()
                    .PostJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                return Result.Success(response.StatusCode == 200);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "failed to post log activity {activityType}, {eventName}, {message}", activityType, eventName, message);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Builds the body as a JsonObject rather than a typed request so arbitrary caller
        /// properties can be merged in. resolve_ticket is sent as the string "true" or "false", not
        /// a JSON boolean.
        /// </summary>
        public async Task<IResult> CloseRmmAlert(string category, bool closeAlertTicket, object properties = default, CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure)
                    return Result.Failure(urlResult.Error);

                var request = new JsonObject
                {
                    ["uuid"] = _deviceConfig.DeviceUuid,
                    ["trigger"] = category,
                    ["resolve_ticket"] = closeAlertTicket ? "true" : "false"
                };

                // Add any additional properties
                if (properties != null)
                {
                    // SerializeToNode gives a JsonObject only for values that serialize to a JSON
                    // object. An array, string or number yields another node type, the cast
                    // returns null and properties are ignored.
                    var propertiesJson = JsonSerializer.SerializeToNode(properties) as JsonObject;
                    if (propertiesJson != null)
                    {
                        foreach (var property in propertiesJson)
                        {
                            // DeepClone is needed because a JsonNode can belong to only one
                            // parent, and attaching a node still owned by propertiesJson would
                            // throw. A caller key equal to an existing one replaces it, so
                            // properties can change resolve_ticket.
                            request[property.Key] = property.Value?.DeepClone();
                        }
                    }
                }

                // Re-applied after the merge so a uuid or trigger key in properties cannot replace
                // the device UUID or category. For example, properties {trigger: "x"} with
                // category "disk" still sends trigger "disk".
                request["uuid"] = _deviceConfig.DeviceUuid; // Ensure UUID is set
                request["trigger"] = category; // Ensure category is set

                // The response is not inspected, so any outcome that does not throw counts as
                // success.
                await urlResult.Value
                    .AppendPathSegment("api/brinefen_device/rmm_alerts/clear_alert")
                    .ConfigureBrinefenFlurl()
                    .PostJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                // Written through Serilog's static Log rather than the injected logger, so it
                // follows the global logger configuration.
                Log.Information("Cleaned previously enabled alert: {category}", category);
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to cleanup enabled alert {category}", category);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Posts to the configured ApiUrl and never calls GetDirectApiUrl, so it can run before
        /// shop data is loaded. properties is passed through untouched and serialized as whatever
        /// object the caller gives.
        /// </summary>
        public async Task<IResult> SendRmmAlert(string title, string description, object properties = default, CancellationToken cancellationToken = default)
        {
            try
            {
                var request = new SendRmmAlertRequest
                {
                    DeviceUuid = _deviceConfig.DeviceUuid,
                    Trigger = title,
                    Description = description,
                    Properties = properties
                };

                var response = await _endpointConfig.ApiUrl
                    .AppendPathSegment("/device_api/rmm_alert")
                    .ConfigureBrinefenFlurl()
                    .PostJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                // The status check only affects this log line. The method returns success for any
                // response that does not throw.
                _logger.Information("SendRmmAlert result: isSuccess={isSuccess}", response.StatusCode == 200);

                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to Send Rmm Alert title={title}, description={description}, properties={@properties}", title, description, properties);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Posts the ticket and deserializes the reply into CreateTicketResponse. status defaults
        /// to "New". WithLogging is applied here and in AddTimerEntryToTicket only.
        /// </summary>
        public async Task<IResult<ITicket>> CreateNewTicket(
            string subject,
            string message,
            string issueType,
            string userId,
            string ticketTypeId,
            Dictionary<string, string> properties,
            string status = "New",
            CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure) return Result.Failure<ITicket>(urlResult.Error);

                var request = new CreateTicketRequest
                {
                    Uuid = _deviceConfig.DeviceUuid,
                    Status = status,
                    Subject = subject,
                    Description = message,
                    IssueType = issueType,
                    UserId = userId,
                    TicketTypeId = ticketTypeId,
                    Properties = properties
                };

                var jsonResponse = await urlResult.Value
                    .AppendPathSegment("api/brinefen_device/tickets")
                    .ConfigureBrinefenFlurl()
                    .WithLogging()
                    .PostJsonAsync(request, cancellationToken)
                    .ReceiveJson<CreateTicketResponse>()
                    .ConfigureAwait(false);

                // A reply that parses but lacks a ticket, such as an empty JSON object, becomes a
                // failure, so callers never receive a successful Result holding null.
                if (jsonResponse.Ticket == null)
                    return Result.Failure<ITicket>("Failed to create ticket: response contained no ticket data");

                return Result.Success<ITicket>(jsonResponse.Ticket);
            }
            catch (Exception ex)
            {
                // Only subject and issue type are logged here. The message body, user id and
                // properties are left out.
                _logger.Error(ex, "Failed to create new ticket subject={subject}, issueType={issueType}",
                    subject, issueType);
                return Result.Failure<ITicket>(ex.Message);
            }
        }

        /// <summary>
        /// hidden and doNotEmail default to true and are encoded as the strings "1" or "0". For
        /// example, hidden=false with doNotEmail=true sends Hidden "0" and DoNotEmail "1".
        /// </summary>
        public async Task<IResult> AddCommentToTicket(
           string ticketId,
           string subject,
           string comment,
           bool hidden = true,
           bool doNotEmail = true,
           CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure)
                    return Result.Failure(urlResult.Error);

                var request = new AddCommentToTicketRequest
                {
                    Uuid = _deviceConfig.DeviceUuid,
                    Body = comment,
                    Subject = subject,
                    Hidden = hidden ? "1" : "0",
                    DoNotEmail = doNotEmail ? "1" : "0"
                };

                // ticketId becomes its own segment between tickets and add_comment, giving a path
                // of the form tickets/{ticketId}/add_comment under the direct URL.
                await urlResult.Value
                    .AppendPathSegments($"/api/brinefen_device/tickets", ticketId, "add_comment")
                    .ConfigureBrinefenFlurl()
                    .PostJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                // The full comment text is written to the log on success and on failure alike.
                _logger.Information("added new comment to ticket id={ticketId}, subject={subject}, comment={comment}", ticketId, subject, comment);
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to add comment to ticket id={ticketId}, subject={subject}, comment={comment}", ticketId, subject, comment);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// startTime is forwarded as the caller's string without parsing or validation, so its
        /// format must be one the backend accepts. durationMinutes is sent as a number and
        /// chargeTime as the string "true" or "false".
        /// </summary>
        public async Task<IResult> AddTimerEntryToTicket(
            string ticketIdOrNumber,
            string startTime,
            int durationMinutes,
            string notes,
            string userIdOrEmail,
            bool chargeTime,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure)
                    return Result.Failure(urlResult.Error);

                var request = new AddTimerEntryRequest
                {
                    Uuid = _deviceConfig.DeviceUuid,
                    StartAt = startTime,
                    DurationMinutes = durationMinutes,
                    Notes = notes,
                    UserIdOrEmail = userIdOrEmail,
                    ChargeTime = chargeTime ? "true" : "false"
                };

                // The path takes the form tickets/{ticketIdOrNumber}/add_timer_entry, so either an
                // id or a ticket number fills the middle segment.
                await urlResult.Value
                    .AppendPathSegments($"/api/brinefen_device/tickets", ticketIdOrNumber, "add_timer_entry")
                    .ConfigureBrinefenFlurl()
                    .WithLogging()
                    .PostJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                _logger.Information("added timer entry to ticket id={ticketIdOrNumber}, start_at={startAt}, duration={duration}",
                    ticketIdOrNumber, startTime, durationMinutes);
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to add timer entry to ticket id={ticketIdOrNumber}, start_at={startAt}, duration={duration}",
                    ticketIdOrNumber, startTime, durationMinutes);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Asks the backend to send an ad hoc email for this device. Success means only that the
        /// POST did not throw, not that the mail was delivered.
        /// </summary>
        public async Task<IResult> SendEmail(string to, string subject, string body, CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure)
                    return Result.Failure(urlResult.Error);

                var request = new SendEmailRequest
                {
                    Uuid = _deviceConfig.DeviceUuid,
                    To = to,
                    Subject = subject,
                    Body = body
                };

                await urlResult.Value
                    .AppendPathSegment("api/brinefen_device/emails/send_adhoc_email")
                    .ConfigureBrinefenFlurl()
                    .PostJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                Log.Information("Email to {to} with subject '{subject}' was sent", to, subject);
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to send email to {to} with subject '{subject}'", to, subject);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Sets one named custom field on this device's asset. The value travels as a string
        /// whatever it represents.
        /// </summary>
        public async Task<IResult> SetAssetField(string name, string value, CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure)
                    return Result.Failure(urlResult.Error);

                var request = new SetAssetFieldRequest
                {
                    Uuid = _deviceConfig.DeviceUuid,
                    FieldName = name,
                    FieldValue = value
                };

                await urlResult.Value
                    .AppendPathSegment("api/brinefen_device/custom_fields/set_asset_field")
                    .ConfigureBrinefenFlurl()
                    .PostJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                Log.Information("Field {name} was set to '{value}'", name, value);
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set field {name} to '{value}'", name, value);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Uses PUT on tickets/{ticketIdOrNumber}. The status and a single custom field name and
        /// value pair travel in the same request.
        /// </summary>
        public async Task<IResult> UpdateBrinefenTicket(string ticketIdOrNumber, string status, string customFieldName, string customFieldValue, CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure)
                    return Result.Failure(urlResult.Error);

                var request = new UpdateTicketRequest
                {
                    Uuid = _deviceConfig.DeviceUuid,
                    Status = status,
                    CustomFieldName = customFieldName,
                    CustomFieldValue = customFieldValue
                };

                await urlResult.Value
                    .AppendPathSegments("/api/brinefen_device/tickets", ticketIdOrNumber)
                    .ConfigureBrinefenFlurl()
                    .PutJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                _logger.Information("Ticket was updated id={ticketIdOrNumber}, status={status}, custom field={customFieldName}:{customFieldValue}", ticketIdOrNumber, status, customFieldName, customFieldValue);
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to update ticket id={ticketIdOrNumber}, status={status}, custom field={customFieldName}:{customFieldValue}", ticketIdOrNumber, status, customFieldName, customFieldValue);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Asks the backend to fetch the file from url itself and store it as filename. No file
        /// bytes leave the device, and the method does not check that url is reachable.
        /// </summary>
        public async Task<IResult> UploadFile(string url, string filename, CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure)
                    return Result.Failure(urlResult.Error);

                var request = new UploadFileRequest
                {
                    Uuid = _deviceConfig.DeviceUuid,
                    Url = url,
                    Filename = filename
                };

                await urlResult.Value
                    .AppendPathSegment("api/brinefen_device/files/upload_file_from_url")
                    .ConfigureBrinefenFlurl()
                    .PostJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "can't upload file {filename} from {url}", filename, url);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// The request body carries the real password. The log line below uses the caller-supplied
        /// maskedPassword instead, so the plain password is not logged here.
        /// </summary>
        public async Task<IResult> SendRemoteAccessEvent(
            string remoteAccessUuid,
            string password,
            string maskedPassword,
            RemoteAccessEventType eventType,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure)
                    return Result.Failure(urlResult.Error);

                var request = new RemoteAccessEvent
                {
                    Uuid = _deviceConfig.DeviceUuid,
                    SplashtopUuid = remoteAccessUuid,
                    Password = password,
                    EventType = eventType
                };

                // The anonymous object picks only the fields meant for the structured {@event}
                // log. Logging request itself would include the password.
                Log.Information("Sending splashtop event to '{url}': {@event}", urlResult.Value,
                    new { request.Uuid, request.EventType, request.SplashtopUuid, maskedPassword });
                var response = await urlResult.Value
                    .AppendPathSegment("/api/brinefen_device/remote_access/log_event")
                    .ConfigureBrinefenFlurl()
                    .PostJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                // Unlike PostActivityLog, the status decides the outcome here. 200 and 201
                // succeed, and any other status that reaches this point, such as 202 or 204, is
                // reported as a failure.
                return response.StatusCode == 200 || response.StatusCode == 201
                    ? Result.Success()
                    : Result.Failure("Failed to send remote access event");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to send remote access event remoteAccessUuid={remoteAccessUuid}, eventType={eventType}",
                    remoteAccessUuid, eventType);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Posts to ApiUrl plus device_api/alert and returns the parsed AlertedTriggerResponse as
        /// its interface type. Only the event's Name and Description are sent; unlike in
        /// RemoveAlert, its Properties are not.
        /// </summary>
        public async Task<IResult<IAlertedTriggerResponse>> CreateAlert(
            IAlertEvent alertEvent,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // An anonymous object is serialized, so the JSON field names follow these property
                // names as shaped by the Brinefen Flurl serializer settings.
                var request = new
                {
                    DeviceUuid = _deviceConfig.DeviceUuid,
                    alertEvent.Name,
                    alertEvent.Description
                };

                _logger.Information("sending create alert {@alert}", alertEvent);
                var result = await _endpointConfig.ApiUrl
                    .AppendPathSegment("/device_api/alert")
                    .ConfigureBrinefenFlurl()

                    .PostJsonAsync(request, cancellationToken)
                    .ReceiveJson<AlertedTriggerResponse>()
                    .ConfigureAwait(false);

                _logger.Information("Created alert {@alert}", alertEvent);
                return Result.Success<IAlertedTriggerResponse>(result);
            }
            catch (Exception ex)
            {
                // The failure message is built from alertEvent's string form rather than
                // ex.Message. Callers see which alert failed, and the exception details stay in
                // the log.
                var message = $"Failed to create alert {alertEvent}";

                _logger.Error(ex, message);
                return Result.Failure<IAlertedTriggerResponse>(message);
            }
        }

        /// <summary>
        /// Clears an alert through ApiUrl plus device_api/clear_alert, sending Name and Properties
        /// with the device UUID. The response is not read, so success means only that nothing
        /// threw.
        /// </summary>
        public async Task<IResult> RemoveAlert(IAlertEvent alertEvent, CancellationToken cancellationToken = default)
        {
            try
            {
                var request = new
                {
                    DeviceUuid = _deviceConfig.DeviceUuid,
                    alertEvent.Name,
                    alertEvent.Properties
                };

                await _endpointConfig.ApiUrl
                    .AppendPathSegment("/device_api/clear_alert")
                    .ConfigureBrinefenFlurl()
                    .PostJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                Log.Information("Cleaned previously enabled alert: {@alert}", alertEvent);
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to cleanup enabled alert {@alert}", alertEvent);
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Uploads the agent's public key with PUT to the shop's direct URL. The key string is sent
        /// as given, and the failure log leaves the key itself out.
        /// </summary>
        public async Task<IResult> SendPublicKeyAsync(string publicKey, CancellationToken cancellationToken = default)
        {
            try
            {
                var urlResult = GetDirectApiUrl();
                if (urlResult.IsFailure)
                    return Result.Failure(urlResult.Error);

                var request = new
                {
                    Uuid = _deviceConfig.DeviceUuid,
                    PublicKey = publicKey
                };

                await urlResult.Value
                    .AppendPathSegment("api/brinefen_device/agent_public_key")
                    .ConfigureBrinefenFlurl()
                    .PutJsonAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to send RSA public key to backend");
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Get the direct API URL by deriving it from the base API URL and shop subdomain.
        /// </summary>
        private IResult<string> GetDirectApiUrl()
        {
            try
            {
                // The cache is checked first, so the checks below run only until one call
                // succeeds. A failure leaves the cache empty, so the next call tries again.
                if (!string.IsNullOrEmpty(_directApiUrl))
                    return Result.Success<string>(_directApiUrl);

                // This is checked before any URL work, although the derivation does not use it, so
                // direct-URL methods fail early when no device UUID is configured.
                if (string.IsNullOrEmpty(_deviceConfig.DeviceUuid))
                {
                    return Result.Failure<string>("Device UUID is not configured");
                }

                // Shop metadata is loaded from instance_summary.json and must be available by the time workers start
                if (_storageService.Shop == null)
                {
                    return Result.Failure<string>("Shop information not available yet (instance_summary.json may not be loaded)");
                }

                // A non-whitespace DirectApiUrl supplies the host to derive from; otherwise ApiUrl
                // does. Only its host is used, so scheme, port and path are dropped and the result
                // always uses https.
                var apiUrl = !string.IsNullOrWhiteSpace(_endpointConfig.DirectApiUrl)
                    ? _endpointConfig.DirectApiUrl
                    : _endpointConfig.ApiUrl;

                if (string.IsNullOrWhiteSpace(apiUrl))
                {
                    return Result.Failure<string>("API URL is not configured");
                }

                // Parse the base host to extract the domain suffix
                var uri = new Uri(apiUrl);
                // If apiUrl is relative or malformed, the Uri constructor above throws, and the
                // general catch below returns a failure.
                var host = uri.Host;
                var hostParts = host.Split('.');
                
                // Remove the first segment to get the domain suffix
                var domainSuffix = string.Join(".", hostParts.Skip(1));
                
                // Use the shop's subdomain from instance_summary.json (shop.SubDomain)
                var shopSubdomain = _storageService.Shop.SubDomain;
                
                // Construct the direct API URL: https://{shopSubdomain}.{domainSuffix}
                _directApiUrl = $"https://{shopSubdomain}.{domainSuffix}";

                _logger.Information("Backend API initialized with URL: {url}", _directApiUrl);
                return Result.Success<string>(_directApiUrl);
            }
            catch (FileLoadException e)
            {
                // A FileLoadException is logged and rethrown instead of becoming a failure. Each
                // public method's own general catch still turns it into a failed Result there.
                _logger.Error(e, "Failed to load assembly. Restarting...");
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a bad URL format, becomes a failure whose message
                // carries the exception text. Nothing is cached in that case.
                _logger.Error(ex, "Failed to initialize Backend API");
                return Result.Failure<string>($"Failed to initialize Backend API: {ex.Message}");
            }
        }
    }
}
