/*
 * Describes one HID usage of a device as received in JSON: usage page, usage, report type, value
 * type and report size, all required.
 */
using Fenlario.NET.Sdk.Comm;
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal class HidUsage
    {
        [JsonProperty("usagePage", Required = Required.Always)]
        public int UsagePage { get; internal set; }

        [JsonProperty("usage", Required = Required.Always)]
        public int Usage { get; internal set; }

        /// <summary>
        /// The enum is read and written by name rather than by number, as is HidValueType below.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [JsonProperty("reportType", Required = Required.Always)]
        public ReportType ReportType { get; internal set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [JsonProperty("valueType", Required = Required.Always)]
        public HidValueType HidValueType { get; internal set; }

        /// <summary>
        /// GnpChannel uses this as the largest chunk it writes per output report.
        /// </summary>
        [JsonProperty("reportSize", Required = Required.Always)]
        public int ReportSize { get; internal set; }

        public override string ToString()
        {
            return
                $"UsagePage: {UsagePage}, Usage: {Usage}, ReportType: {ReportType}, HidValueType: {HidValueType}, ReportSize: {ReportSize}";
        }
    }
}
