/*
 * Describes one monitoring alert with identity, flags, description, type, timestamps and an
 * optional untyped payload. The full constructor sets every member except Id. Id and the two
 * timestamps stay settable afterwards. The parameterless constructor leaves the get-only members
 * at their defaults, with no way to set them later.
 */
using System;
using Brinefen.Agent.DataModels.Interfaces.Monitoring;

namespace Brinefen.Agent.DataModels.Contracts.Monitoring
{
    public sealed class AlertEvent : IAlertEvent
    {
        public AlertEvent(
            string name, 
            string key, 
            bool updatable, 
            bool clearable, 
            bool isActive, 
            DateTime? lastCheckedAt, 
            DateTime? lastAlertedAt, 
            string description, 
            AlertType alertType, 
            object properties = null
        )
        {
            Name = name;
            Key = key;
            Updatable = updatable;
            Clearable = clearable;
            IsActive = isActive;
            LastCheckedAt = lastCheckedAt;
            LastAlertedAt = lastAlertedAt;
            Description = description;
            AlertType = alertType;
            Properties = properties;
        }

        /// <summary>
        /// Get-only members keep their default values here: null, false, or AlertType's default.
        /// </summary>
        public AlertEvent() { }

        /// <summary>
        /// Neither constructor assigns it, so it stays null until set.
        /// </summary>
        public int? Id { get; set; }
        public AlertType AlertType { get; }
        public string Name { get; }
        public string Key { get; } 
        public bool Updatable { get; }
        public bool Clearable { get; }
        public bool IsActive { get; }
        public DateTime? LastCheckedAt { get; set; }
        public DateTime? LastAlertedAt { get; set; }
        public string Description { get; }
        public object Properties { get; }
    }
}
