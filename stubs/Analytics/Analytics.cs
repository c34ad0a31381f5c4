// Stand-in for Unity Analytics (namespace UnityEngine.Analytics), written for this project; it is
// not Unity's code. Nothing leaves the process: the user properties are kept in static properties
// and each custom event or transaction is appended to Analytics.Sent, so that it can be read back.
using System;
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum Gender { Male, Female, Unknown }

    public enum AnalyticsResult
    {
        Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests,
        InvalidData, UnsupportedPlatform
    }

    public static class Analytics
    {
        /// <summary>Custom events carry at most this many parameters, as in Unity Analytics.</summary>
        public const int MaxParameters = 10;

        public enum RecordKind { CustomEvent, Transaction }

        /// <summary>One thing sent: a custom event (Name, Parameters or Position) or a transaction.</summary>
        public sealed class Record
        {
            public RecordKind Kind;
            /// <summary>The event name, or the product id of a transaction.</summary>
            public string Name;
            /// <summary>A copy of the event's parameters (empty when none were given).</summary>
            public Dictionary<string, object> Parameters = new Dictionary<string, object>();
            public Vector3? Position;
            public decimal Amount;
            public string Currency;
            public string Receipt;
            public string Signature;
            public override string ToString()
            {
                if (Kind == RecordKind.Transaction) return "Transaction " + Name + " " + Amount + " " + Currency;
                var parts = new List<string>();
                foreach (var kv in Parameters) parts.Add(kv.Key + "=" + kv.Value);
                return "CustomEvent " + Name + (Position.HasValue ? " " + Position.Value : "") + " {" + string.Join(", ", parts) + "}";
            }
        }

        /// <summary>Everything sent, oldest first.</summary>
        public static readonly List<Record> Sent = new List<Record>();

        public static string UserId { get; private set; }
        public static Gender UserGender { get; private set; }
        public static int UserBirthYear { get; private set; }

        public static AnalyticsResult SetUserId(string userId)
        {
            if (string.IsNullOrEmpty(userId)) return AnalyticsResult.InvalidData;
            UserId = userId;
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserGender(Gender gender) { UserGender = gender; return AnalyticsResult.Ok; }

        public static AnalyticsResult SetUserBirthYear(int birthYear) { UserBirthYear = birthYear; return AnalyticsResult.Ok; }

        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return CustomEvent(customEventName, null);
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            if (eventData != null && eventData.Count > MaxParameters) return AnalyticsResult.TooManyItems;
            var r = new Record { Kind = RecordKind.CustomEvent, Name = customEventName };
            if (eventData != null) foreach (var kv in eventData) r.Parameters[kv.Key] = kv.Value;
            Sent.Add(r);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, Vector3 position)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            Sent.Add(new Record { Kind = RecordKind.CustomEvent, Name = customEventName, Position = position });
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            return Transaction(productId, amount, currency, null, null);
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            if (string.IsNullOrEmpty(productId)) return AnalyticsResult.InvalidData;
            Sent.Add(new Record
            {
                Kind = RecordKind.Transaction, Name = productId, Amount = amount, Currency = currency,
                Receipt = receiptPurchaseData, Signature = signature
            });
            return AnalyticsResult.Ok;
        }
    }
}
