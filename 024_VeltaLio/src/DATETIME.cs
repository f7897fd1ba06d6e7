/*
 * Stores a point in time as a one-byte epoch code plus a signed 64-bit count of seconds from that
 * epoch, or of milliseconds for Jan010001ms, serialized as 9 bytes: the code byte, then the
 * big-endian count. The count is the real state, and _dateTime is a cache that OnTicksChanged
 * rebuilds whenever the count or the code changes. Setting Data converts the date into a count for
 * the current epoch and then rebuilds the cache from that count, so Data afterwards returns the
 * truncated value, not the one assigned.
 */
using System;

namespace VeltaLio
{
    public enum EpochDate : byte
    {
        /// <summary>
        /// <c>AD</c> 1970 Jan 01 00:00:00 (i.e. <c>Epoch</c> Time)
        /// </summary>        
        Default = 0,

        /// <summary>
        /// <c>AD</c> 0001 Jan 01 00:00:00 (i.e. <c>MinValue</c> Time)
        /// </summary>        
        Jan010001 = 1,

        /// <summary>
        /// <c>AD</c> 1970 Jan 01 00:00:00
        /// </summary>        
        Jan011970 = 2,

        /// <summary>
        /// <c>AD</c> 2001 Jan 01 00:00:00
        /// </summary>        
        Jan012001 = 3,

        /// <summary>
        /// <c>AD</c> 0001 Jan 01 00:00:00 (with <c>Ticks</c> segmented into <c>Milliseconds</c>)
        /// </summary>        
        Jan010001ms = 4
    }

    public class DATETIME : ApData<DateTime>
    {
        public static readonly DateTime EpochJan010001 = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static readonly DateTime EpochJan011970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static readonly DateTime EpochJan012001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Holds seconds or milliseconds since the epoch named by _epochDate, depending on the
        /// code; this field, not _dateTime, is what gets serialized.
        /// </summary>
        private INT_64 _ticks;
        private UINT_8 _epochDate;
        private DateTime _dateTime;

        /// <summary>
        /// A new instance counts seconds from 0001-01-01 UTC with a count of 0, so Data starts at
        /// that date.
        /// </summary>
        public DATETIME() : this(EpochDate.Jan010001)
        {
        }

        public DATETIME(EpochDate epoch)
        {
            _ticks = new INT_64();
            _epochDate = new UINT_8();
            _dateTime = DateTime.MinValue;

            // The epoch code must be set before OnTicksChanged, which reads it to choose the base
            // date.
            _epochDate.Data = (byte)epoch;
            OnTicksChanged();
        }

        public EpochDate EpochDate
        {
            // Any byte is accepted; a code outside the enum, such as 7, falls to the default
            // branches below and counts seconds from 1970.
            get { return (EpochDate)Enum.ToObject(typeof(EpochDate), _epochDate.Data); }
            set { OnEpochDateChange(value); }
        }

        public long Ticks
        {
            get { return _ticks.Data; }
            set { _ticks.Data = value; OnTicksChanged(); }
        }

        private void OnTicksChanged()
        {
            switch (this.EpochDate)
            {
                case EpochDate.Jan010001:
                    _dateTime = EpochJan010001.AddSeconds(Ticks);
                    break;

                case EpochDate.Jan010001ms:
                    _dateTime = EpochJan010001.AddMilliseconds(Ticks);
                    break;

                case EpochDate.Jan012001:
                    _dateTime = EpochJan012001.AddSeconds(Ticks);
                    break;

                case EpochDate.Jan011970:
                case EpochDate.Default:
                default:
                    _dateTime = EpochJan011970.AddSeconds(Ticks);
                    break;
            }
        }

        private void OnEpochDateChange(EpochDate value)
        {
            // Keeps the same instant while changing its encoding: the old code is captured so the
            // current count can be read, and the new code is stored first so the Data setter
            // re-encodes for it. Example: a count of 62135596800 under Jan010001 is 1970-01-01,
            // and switching to Jan011970 turns the count into 0.
            EpochDate prevEpochDate = this.EpochDate;
            _epochDate.Data = (byte)value;
            switch (prevEpochDate)
            {
                case EpochDate.Jan010001:
                    this.Data = EpochJan010001.AddSeconds(Ticks);
                    break;

                case EpochDate.Jan010001ms:
                    this.Data = EpochJan010001.AddMilliseconds(Ticks);
                    break;

                case EpochDate.Jan012001:
                    this.Data = EpochJan012001.AddSeconds(Ticks);
                    break;

                case EpochDate.Jan011970:
                case EpochDate.Default:
                default:
                    this.Data = EpochJan011970.AddSeconds(Ticks);
                    break;
            }
        }

        private void OnDateTimeChange(DateTime value)
        {
            switch (this.EpochDate)
            {
                case EpochDate.Jan010001:
                    // DateTime.Ticks counts 100 ns units from 0001-01-01, so this division gives
                    // whole seconds from that epoch; integer division drops the fraction, so
                    // 12:00:00.750 is stored as 12:00:00.
                    Ticks = (value.Ticks / TimeSpan.TicksPerSecond);
                    break;

                case EpochDate.Jan010001ms:
                    Ticks = (value.Ticks / TimeSpan.TicksPerMillisecond);
                    break;

                case EpochDate.Jan012001:
                    // The input's Kind is not looked at; only its Ticks, measured against the
                    // epoch's Ticks, are used. Example: 2001-01-01 00:01:30 gives 90.
                    Ticks = ((value.Ticks - EpochJan012001.Ticks) / TimeSpan.TicksPerSecond);
                    break;

                case EpochDate.Jan011970:
                case EpochDate.Default:
                default:
                    Ticks = ((value.Ticks - EpochJan011970.Ticks) / TimeSpan.TicksPerSecond);
                    break;
            }
        }

        public override DateTime Data
        {
            get
            {
                return _dateTime;
            }

            set
            {
                OnDateTimeChange(value);
            }
        }

        public override ApDataType Type { get { return ApDataType.DATETIME; } }

        public override byte[] Convert()
        {
            int offset = 0;
            byte[] value = new byte[DataLength];
            Buffer.BlockCopy(_epochDate.Convert(), 0, value, offset, _epochDate.DataLength); offset += _epochDate.DataLength;
            Buffer.BlockCopy(_ticks.Convert(), 0, value, offset, _ticks.DataLength); offset += _ticks.DataLength;
            return value;
        }

        public override int DataLength
        {
            get { return (_epochDate.DataLength + _ticks.DataLength); }
        }

        /// <summary>
        /// The length argument is ignored; the code byte and the 8-byte count are read in turn, and
        /// the cache is then rebuilt because the fields were filled without going through their
        /// setters.
        /// </summary>
        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            int offset = startIndex;
            _epochDate.Parse(data, offset); offset += _epochDate.DataLength;
            _ticks.Parse(data, offset, _ticks.DataLength); offset += _ticks.DataLength;
            this.OnTicksChanged();
        }

        public static implicit operator DATETIME(DateTime value)
        {
            return new DATETIME() { Data = value };
        }

        public static implicit operator DateTime(DATETIME value)
        {
            if (value != null)
                return value.Data;

            // A null instance converts to DateTime.MinValue.
            return new DateTime();
        }
    }
}
