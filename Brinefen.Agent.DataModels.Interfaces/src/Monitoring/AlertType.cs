/*
 * Category of an alert, carried by IAlertEvent.AlertType; Brinefen is the zero value.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Monitoring;

public enum AlertType
{
    Brinefen,
    CweRmm,
    Device
}
