/*
 * EnumMember attributes give each member a lower-case serialized name, such as feature for
 * Feature.
 */
using System.Runtime.Serialization;

namespace Fenlario.NET.Sdk.DTOs.Events;

internal enum HidValueType
{
    [EnumMember(Value = "absolute")]
    Absolute,

    [EnumMember(Value = "relative")]
    Relative
}

internal enum ReportType
{
    [EnumMember(Value = "input")]
    Input,

    [EnumMember(Value = "output")]
    Output,

    [EnumMember(Value = "feature")]
    Feature
}
