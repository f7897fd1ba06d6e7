/*
 * Defines a message that carries a sequence number, a reference number, an action and a JSON
 * payload tagged with a type name. Each construction takes the next number from one process-wide
 * counter. A reply copies the request's number, so its reference equals the request's.
 */
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VeltaLio.Net
{
    public class JMessage : IWaitableMessage
    {
        [JsonProperty("sequence-number")]
        public int SequenceNumber { get; set; }

        private int refSequenceNumber;
        [JsonProperty("reference-sequence-number")]
        public int ReferenceSequenceNumber
        {
            get
            {
                // An unset (zero) reference falls back to the message's own number, so a request
                // refers to itself.
                return (refSequenceNumber == 0) ? SequenceNumber : refSequenceNumber;
            }
            set
            {
                refSequenceNumber = value;
            }
        }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("data-type")]
        public string Type { get; set; }

        [JsonProperty("data")]
        public JObject Data { get; set; }

        [JsonIgnore]
        public bool HasData
        {
            get
            {
                return Data != null && Data.Type != JTokenType.Null;
            }
        }

        // sequence number generator
        static int seqCounter = 0;

        // sequence increment step
        static int seqIncrementCount = 1;

        public T GetData<T>()
        {
            return (Data != null)? Data.ToObject<T>(): default(T);
        }

        public void SetData<T>(T data)
        {
            // For null or default input, the declared T names the payload and Data is cleared,
            // because there is no object to take a runtime type from.
            if (EqualityComparer<T>.Default.Equals(data, default(T)))
            {
                Type = typeof(T).FullName;
                Data = null;
            }
            else
            {
                // Use runtime type for serialization so the concrete type's properties are written
                var actualType = data.GetType();
                Type = actualType.FullName;
                Data = JObject.FromObject(data);
            }
        }

        public JMessage()
        {
            // Interlocked.Add gives concurrent constructions distinct numbers; with counter 0 and
            // step 1 the first message gets 1.
            SequenceNumber = Interlocked.Add(ref seqCounter, seqIncrementCount);
        }

        public JMessage(int baseSequenceNumber = 0, int incrementCount = 1)
        {
            // Both settings change the shared counter for every later message: new JMessage(100,
            // 5) gets 105, and a following new JMessage() gets 110.
            if (baseSequenceNumber > 0)
            {
                Interlocked.Exchange(ref seqCounter, baseSequenceNumber);
            }

            if(incrementCount > 1)
            {
                Interlocked.Exchange(ref seqIncrementCount, incrementCount);
            }

            SequenceNumber = Interlocked.Add(ref seqCounter, seqIncrementCount);
        }

        public JMessage CreateResponse()
        {
            // The initializer runs the parameterless constructor, which advances the shared
            // counter. Its number is then overwritten, so the reply carries the request's number
            // as both its sequence and its reference.
            return new JMessage
            {
                SequenceNumber = SequenceNumber,
                ReferenceSequenceNumber = SequenceNumber,
                Action = Action
            };
        }

        public override string ToString()
        {
            return this.ToSafeLogString();
        }
    }
}
