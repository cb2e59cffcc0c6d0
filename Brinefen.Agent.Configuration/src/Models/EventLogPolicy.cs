/*
 * Named set of event log triggers with value equality. Two policies are equal when their names
 * match and their trigger sequences match item by item, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class EventLogPolicy : IEventLogPolicy, IEquatable<EventLogPolicy>
{
    /// <summary>
    /// Name and Queries start non-null, so Equals and GetHashCode work on a fresh instance.
    /// </summary>
    public EventLogPolicy()
    {
        Name = "" ;
        Queries = new List<EventLogTrigger>() ;
    }

    [DataMember(Name = "name")]
    public string Name { get; set; }

    [DataMember(Name = "queries")]
    public IEnumerable<EventLogTrigger> Queries { get; set; }

    /// <summary>
    /// Interface callers get the same sequence, typed through IEnumerable covariance.
    /// </summary>
    IEnumerable<IEventLogTrigger> IEventLogPolicy.Queries => Queries ;

    public bool Equals(EventLogPolicy? other)
    {
        return other != null && string.Equals(Name, other.Name) && Queries.SequenceEqual(other.Queries) ;
    }

    public override bool Equals(object? obj)
    {
        if ( obj is null ) return false ;

        if ( ReferenceEquals(this, obj) ) return true ;

        // An exact type match is required, so an instance of a derived class never equals a base
        // instance.
        return obj.GetType() == GetType() && Equals((EventLogPolicy) obj) ;
    }

    /// <summary>
    /// Queries is hashed by its items in order, as Equals compares them.
    /// </summary>
    public override int GetHashCode() => unchecked(Queries.Aggregate(Name.GetHashCode() * 23, (hash, query) => hash * 397 ^ query.GetHashCode())) ;
}
