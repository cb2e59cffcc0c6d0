/*
 * One event log match rule with five string criteria and a severity. The text setters replace
 * null, empty or whitespace input with "%", the value the fields start with, so no criterion is
 * ever null or blank. Equality and hashing compare all six values.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Brinefen.Agent.Configuration.JsonConverters;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class EventLogTrigger : IEventLogTrigger, IEquatable<EventLogTrigger>
{
    private string            _eventId   = "%" ;
    private string            _source    = "%" ;
    private string            _logName   = "%" ;
    private string            _eventType = "%" ;
    private string            _message   = "%" ;
    /// <summary>
    /// Held as a non-nullable enum, so a null Severity is stored as the enum's default value.
    /// </summary>
    private EventLogSeverity  _severity ;

    [DataMember(Name = "event_id")]
    public string EventId
    {
        get => _eventId ;
        // Example: setting EventId to " " stores "%", so that trigger equals one whose EventId was
        // never set.
        set => _eventId = ! string.IsNullOrWhiteSpace(value) ? value : "%" ;
    }

    [DataMember(Name = "source")]
    public string Source
    {
        get => _source ;
        set => _source = ! string.IsNullOrWhiteSpace(value) ? value : "%" ;
    }

    [DataMember(Name = "log_name")]
    public string LogName
    {
        get => _logName ;
        set => _logName = ! string.IsNullOrWhiteSpace(value) ? value : "%" ;
    }

    [DataMember(Name = "event_type")]
    public string EventType
    {
        get => _eventType ;
        set => _eventType = ! string.IsNullOrWhiteSpace(value) ? value : "%" ;
    }

    [DataMember(Name = "message")]
    public string Message
    {
        get => _message ;
        set => _message = ! string.IsNullOrWhiteSpace(value) ? value : "%" ;
    }

    [DataMember(Name = "severity")]
    [JsonConverter(typeof(EventLogSeverityConverter))]
    public EventLogSeverity? Severity { get => _severity ; set => _severity = value.GetValueOrDefault() ; }

    public bool Equals(EventLogTrigger? other)
    {
        // These string comparisons are ordinal and case-sensitive, whether written as == or
        // string.Equals.
        return other != null && EventId == other.EventId && string.Equals(Source, other.Source) &&
               string.Equals(LogName, other.LogName)  && string.Equals(EventType, other.EventType) &&
               string.Equals(Message, other.Message)  && Severity == other.Severity ;
    }

    public override bool Equals(object? obj)
    {
        if ( ReferenceEquals(null, obj) ) return false ;

        if ( ReferenceEquals(this, obj) ) return true ;

        // Requires the exact same runtime type before comparing values.
        return obj.GetType() == GetType() && Equals((EventLogTrigger) obj) ;
    }

    public override int GetHashCode() =>
        ( ( ( ( EventId.GetHashCode() * 397 ^ Source.GetHashCode() ) * 397 ^ LogName.GetHashCode() ) * 397 ^
            EventType.GetHashCode() ) * 397 ^ Message.GetHashCode() ) * 397 ^ (int) Severity!.Value ;
}
