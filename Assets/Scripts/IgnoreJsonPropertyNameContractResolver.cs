/*
 * Makes Newtonsoft.Json use each member's C# name as its JSON key, ignoring JsonProperty names, by
 * renaming every property the default resolver builds.
 */
using Newtonsoft.Json.Serialization;

internal class IgnoreJsonPropertyNameContractResolver : DefaultContractResolver
{
    protected override System.Collections.Generic.IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
    {
        var properties = base.CreateProperties(type, memberSerialization);
        foreach (var property in properties)
        {
            // UnderlyingName is the member's declared name, so a Success property tagged "success"
            // is read and written as "Success".
            property.PropertyName = property.UnderlyingName;
        }

        return properties;
    }
}
