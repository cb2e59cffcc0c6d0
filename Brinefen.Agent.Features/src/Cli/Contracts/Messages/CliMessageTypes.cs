namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

/// <summary>
/// Enumerates different types of messages that can be passed between the advanced service and the UI.
/// </summary>
public enum CliMessageTypes
{
    /// <summary>
    /// These numeric values travel over the pipe, so existing numbers must not be changed or
    /// reused.
    /// </summary>
    CreateRmmAlert = 1,

    CloseRmmAlert = 2,

    DisplayAlert = 3,

    LogActivity = 4,

    GetScreenCapture = 5,

    SendEmail = 6,

    UploadFile = 7,

    SetAssetField = 8,

    CreateBrinefenTicket = 9,

    CreateBrinefenTicketComment = 10,

    CreateBrinefenTicketTimerEntry = 11,

    UpdateBrinefenTicket = 12,

    BroadcastMessage = 13,

    ShowPermissionsDialog = 14,

    CheckPermissions = 15,

    Sync = 16,
}
