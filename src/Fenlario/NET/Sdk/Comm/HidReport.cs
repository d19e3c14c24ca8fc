/*
 * Holds one HID input report built from a hid-input event, and can print it with its bytes in hex.
 */
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.DTOs.Events;
using System.Text;

namespace Fenlario.NET.Sdk.Comm
{
    internal class HidReport
    {
        public DeviceId Id { get; internal set; }
        public int UsagePage { get; internal set; }
        public int Usage { get; internal set; }
        public byte[] Values { get; internal set; }

        /// <summary>
        /// Copies the event fields one to one, and Values keeps the event's own array reference.
        /// </summary>
        internal static HidReport Deserialize(DTOEventHIDInput inputEvt)
        {
            return new HidReport
            {
                Id = new DeviceId(inputEvt.Id),
                UsagePage = inputEvt.UsagePage,
                Usage = inputEvt.Usage,
                Values = inputEvt.Value
            };
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            // Each byte prints as two upper-case hex digits and the bytes are joined by dashes, so
            // {0x0A, 0xFF} gives 0A-FF and an empty array prints nothing.
            for (int i = 0; i < Values.Length; i++)
            {
                builder.Append(Values[i].ToString("X2"));
                if (i != Values.Length - 1)
                    builder.Append("-");
            }
            return $"HidReport:\nId: {Id}, UsagePage: {UsagePage}, Usage: {Usage},\nValues: {builder}\n";
        }
    }
}
