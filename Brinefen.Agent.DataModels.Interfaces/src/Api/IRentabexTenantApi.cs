/*
 * Tenant-side backend calls: activity logs, alerts, tickets, email, asset fields, file uploads and
 * the agent's public key. The large sync reads that key from the RSA service and sends it through
 * SendPublicKeyAsync.
 */
using Brinefen.Agent.DataModels.Interfaces.Monitoring;
using Brinefen.Agent.DataModels.Interfaces.Ticketing;
using CSharpFunctionalExtensions;

namespace Brinefen.Agent.DataModels.Interfaces.Api;

public interface IRentabexTenantApi
{
    Task<IResult> PostActivityLog(string activityType, string eventName, string message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both alert calls let properties default to null.
    /// </summary>
    Task<IResult> CloseRmmAlert(string category, bool closeTicket, object properties = default, CancellationToken cancellationToken = default);

    Task<IResult> SendRmmAlert(string title, string description, object properties = default, CancellationToken cancellationToken = default);

    /// <summary>
    /// Status defaults to "New"; on success the result carries the created ticket.
    /// </summary>
    Task<IResult<ITicket>> CreateNewTicket(
        string subject,
        string message,
        string issueType,
        string userId,
        string ticketTypeId,
        Dictionary<string, string> properties,
        string status = "New",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The defaults make the comment hidden and not emailed unless the caller says otherwise.
    /// </summary>
    Task<IResult> AddCommentToTicket(
        string ticketId,
        string subject,
        string comment,
        bool hidden = true,
        bool doNotEmail = true,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The start time is passed as a string and the duration in whole minutes.
    /// </summary>
    Task<IResult> AddTimerEntryToTicket(
        string ticketIdOrNumber,
        string startTime,
        int durationMinutes,
        string notes,
        string userIdOrEmail,
        bool chargeTime,
        CancellationToken cancellationToken = default);

    Task<IResult> SendEmail(string to, string subject, string body, CancellationToken cancellationToken = default);

    Task<IResult> SetAssetField(string name, string value, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets a status and one custom field in the same call.
    /// </summary>
    Task<IResult> UpdateBrinefenTicket(
        string ticketIdOrNumber,
        string status,
        string customFieldName,
        string customFieldValue,
        CancellationToken cancellationToken = default);

    Task<IResult> UploadFile(string url, string filename, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the triggered-alert response; RemoveAlert below takes the same event type.
    /// </summary>
    Task<IResult<IAlertedTriggerResponse>> CreateAlert(IAlertEvent alertEvent, CancellationToken cancellationToken = default);

    Task<IResult> RemoveAlert(IAlertEvent alertEvent, CancellationToken cancellationToken = default);

    Task<IResult> SendPublicKeyAsync(string publicKey, CancellationToken cancellationToken = default);
}
