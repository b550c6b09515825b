/*
 * Json.NET contract resolver that stops a fixed set of property names from being written or read
 * whenever the property is declared on FieldParameter or a type derived from it, leaving every
 * other member with the default contract.
 */
using Newtonsoft.Json.Serialization;
using OBNELIN.Marker.Corrections;
using System.Collections.Generic;
using System.Reflection;

namespace MultiPointEditor.Common
{
    public class FieldParameterJsonContractResolver : DefaultContractResolver 
    { 
        private readonly HashSet<string> _ignoredProperties = new HashSet<string>{ "BottomLeft", "TopRight", "IsCustomField", "IsStandardField", 
                                                                                   "Rows", "Columns", "Layers", "Magnifications", "Dimensions",
                                                                                   "FieldSizes", "IsCustomMaxAngle", "IsStandardMaxAngle"};

        protected override JsonProperty CreateProperty(MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            var memberType = member.DeclaringType;

            // A member with no declaring type cannot belong to FieldParameter, so it keeps the
            // default contract.
            if (memberType == null) return property;

            // The match uses PropertyName, the resolved JSON name, and a property declared on a
            // base class of FieldParameter is not matched.
            if(typeof(FieldParameter).IsAssignableFrom(memberType) && _ignoredProperties.Contains(property.PropertyName))
            {
                property.ShouldSerialize = _ => false;
                property.ShouldDeserialize = _ => false;
            }

            return property;
        }
    }

}
