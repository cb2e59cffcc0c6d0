// Stand-in for the DataContractResolver package: a small replacement written for this project from its callers.
// [DataContract] types expose only their [DataMember] members (properties or fields, public or not,
// base classes included), named DataMember.Name or the member name, ordered by DataMember.Order;
// EmitDefaultValue = false leaves default values out on write and [IgnoreDataMember] is skipped.
// [JsonConverter] attributes on public properties keep working. Other types keep the
// DefaultJsonTypeInfoResolver behaviour. Constructor parameters bind to members by member name,
// ignoring case, whatever the JSON name is.
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace System.Text.Json.Serialization.Metadata;

public class DataContractResolver : DefaultJsonTypeInfoResolver
{
    public static DataContractResolver Default { get; } = new();

    public override JsonTypeInfo GetTypeInfo(Type type, JsonSerializerOptions options)
    {
        var info = base.GetTypeInfo(type, options);
        if (info.Kind != JsonTypeInfoKind.Object || !type.IsDefined(typeof(DataContractAttribute), false))
        {
            return info;
        }

        // Properties the default resolver made (public ones) are reused: they carry the converter
        // attributes and are what constructor parameters bind to.
        var made = info.Properties
            .Where(p => p.AttributeProvider is MemberInfo)
            .ToList();
        var members = new List<JsonPropertyInfo>();
        var seen = new HashSet<string>();

        // Most derived type first so overrides win; base-class members are written first (Order ties
        // keep this order).
        var levels = new List<List<JsonPropertyInfo>>();
        for (var t = type; t is not null && t != typeof(object); t = t.BaseType)
        {
            var level = new List<JsonPropertyInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var member in t.GetProperties(flags).Cast<MemberInfo>().Concat(t.GetFields(flags)))
            {
                var dm = member.GetCustomAttribute<DataMemberAttribute>();
                if (dm is null || member.IsDefined(typeof(IgnoreDataMemberAttribute)) || !seen.Add(member.Name))
                {
                    continue;
                }

                var memberType = member is PropertyInfo pi ? pi.PropertyType : ((FieldInfo)member).FieldType;
                var property = made.FirstOrDefault(p => ((MemberInfo)p.AttributeProvider!).Name == member.Name)
                               ?? Create(info, member, memberType);
                property.Name = dm.Name ?? member.Name;
                property.Order = dm.Order;
                if (!dm.EmitDefaultValue)
                {
                    var defaultValue = memberType.IsValueType && Nullable.GetUnderlyingType(memberType) is null
                        ? Activator.CreateInstance(memberType)
                        : null;
                    property.ShouldSerialize = (_, value) => !Equals(value, defaultValue);
                }
                level.Add(property);
            }
            levels.Insert(0, level);
        }

        info.Properties.Clear();
        foreach (var property in levels.SelectMany(l => l))
        {
            info.Properties.Add(property);
        }
        return info;
    }

    // A member the default resolver left out (non-public, or a field): read and written by reflection.
    private static JsonPropertyInfo Create(JsonTypeInfo info, MemberInfo member, Type memberType)
    {
        var property = info.CreateJsonPropertyInfo(memberType, member.Name);
        property.AttributeProvider = member;
        if (member is PropertyInfo pi)
        {
            if (pi.GetMethod is not null) property.Get = pi.GetValue;
            if (pi.SetMethod is not null) property.Set = pi.SetValue;
        }
        else if (member is FieldInfo fi)
        {
            property.Get = fi.GetValue;
            if (!fi.IsInitOnly) property.Set = fi.SetValue;
        }
        return property;
    }
}
