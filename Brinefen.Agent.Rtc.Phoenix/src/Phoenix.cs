/*
 * Holds the Phoenix protocol event names and builds envelopes whose refs come from a counter
 * shared across the process. It also converts envelopes to and from JSON with one shared options
 * instance. Both Deserialize overloads turn malformed JSON into null rather than throwing, so
 * PhoenixChannel's receive loop can log and skip a bad frame.
 */
using System;
using System.Text.Json;
using System.Threading;
using Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;
using Brinefen.Agent.Json;

namespace Brinefen.Agent.Rtc.Phoenix
{
    public static class Phoenix
    {
        public static readonly string Reply = "phx_reply";
        public static readonly string Close = "phx_close";
        public static readonly string Error = "phx_error";
        public static readonly string Join = "phx_join";
        public static readonly string Leave = "phx_leave";

        /// <summary>
        /// Shared by every envelope built without a ref. Interlocked.Increment keeps refs distinct
        /// across threads, so the first ref is "1", and after int.MaxValue it wraps to
        /// int.MinValue.
        /// </summary>
        private static int _refCounter;

        /// <summary>
        /// Built once and reused by every call; property names are matched without regard to case
        /// when reading.
        /// </summary>
        private static readonly JsonSerializerOptions SerializeOptions = new(BrinefenJsonSerializerOptions.Create(omitNulls: false)) { PropertyNameCaseInsensitive = true };

        public static PhoenixEnvelope MakeEnvelope(string topic, string @event, string? @ref = null, object? message = null)
        {
            // A null ref takes the next counter value. A null message becomes an empty object, so
            // Payload is never null here.
            return new PhoenixEnvelope(@ref ?? MakeRef(), topic, @event, message ?? new());
        }

        public static string Serialize(PhoenixEnvelope envelope)
        {
            return JsonSerializer.Serialize(envelope, SerializeOptions);
        }

        public static byte[] SerializeToBytes(PhoenixEnvelope envelope)
        {
            return JsonSerializer.SerializeToUtf8Bytes(envelope, SerializeOptions);
        }

        public static PhoenixEnvelope? Deserialize(string json)
        {
            // Only JsonException is turned into null; a JSON literal null also yields null, and
            // any other exception propagates.
            try
            {
                return JsonSerializer.Deserialize<PhoenixEnvelope>(json, SerializeOptions);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static PhoenixEnvelope? Deserialize(ReadOnlySpan<byte> json)
        {
            try
            {
                return JsonSerializer.Deserialize<PhoenixEnvelope>(json, SerializeOptions);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string MakeRef()
        {
            return Interlocked.Increment(ref _refCounter).ToString();
        }
    }
}
