// Stands in for Anti-Cheat Toolkit: obscured values held plainly, prefs through PlayerPrefs, the time-cheat check.
using System;
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable] public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        [SerializeField] int value;
        public static implicit operator ObscuredInt(int v) => new ObscuredInt { value = v };
        public static implicit operator int(ObscuredInt o) => o.value;
        public static ObscuredInt operator ++(ObscuredInt o) => o.value + 1;
        public bool Equals(ObscuredInt o) => value == o.value;
        public override bool Equals(object obj) => obj is ObscuredInt o && Equals(o);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    [Serializable] public struct ObscuredLong : IEquatable<ObscuredLong>
    {
        [SerializeField] long value;
        public static implicit operator ObscuredLong(long v) => new ObscuredLong { value = v };
        public static implicit operator long(ObscuredLong o) => o.value;
        public bool Equals(ObscuredLong o) => value == o.value;
        public override bool Equals(object obj) => obj is ObscuredLong o && Equals(o);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    [Serializable] public struct ObscuredFloat : IEquatable<ObscuredFloat>
    {
        [SerializeField] float value;
        public static implicit operator ObscuredFloat(float v) => new ObscuredFloat { value = v };
        public static implicit operator float(ObscuredFloat o) => o.value;
        public bool Equals(ObscuredFloat o) => value.Equals(o.value);
        public override bool Equals(object obj) => obj is ObscuredFloat o && Equals(o);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    [Serializable] public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        [SerializeField] bool value;
        public static implicit operator ObscuredBool(bool v) => new ObscuredBool { value = v };
        public static implicit operator bool(ObscuredBool o) => o.value;
        public bool Equals(ObscuredBool o) => value == o.value;
        public override bool Equals(object obj) => obj is ObscuredBool o && Equals(o);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    [Serializable] public sealed class ObscuredString : IEquatable<ObscuredString>
    {
        [SerializeField] string value;
        public static implicit operator ObscuredString(string v) => v == null ? null : new ObscuredString { value = v };
        public static implicit operator string(ObscuredString o) => o?.value;
        public bool Equals(ObscuredString o) => o is not null && value == o.value;
        public override bool Equals(object obj) => Equals(obj as ObscuredString);
        public override int GetHashCode() => value == null ? 0 : value.GetHashCode();
        public override string ToString() => value;
    }

    public static class ObscuredPrefs
    {
        public static string GetString(string key, string defaultValue = "") => PlayerPrefs.GetString(key, defaultValue);
        public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);
        public static void Save() => PlayerPrefs.Save();
    }
}

namespace CodeStage.AntiCheat.Detectors
{
    public static class TimeCheatingDetector
    {
        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // No time server can be reached: online time = this machine's UTC clock + this offset
        // (default: ONLINE_TIME_OFFSET_HOURS hours, 0 when unset).
        public static TimeSpan OnlineTimeOffset { get; set; } = TimeSpan.FromHours(double.TryParse(
            Environment.GetEnvironmentVariable("ONLINE_TIME_OFFSET_HOURS"), NumberStyles.Float,
            CultureInfo.InvariantCulture, out var hours) ? hours : 0);

        // Milliseconds since 1900-01-01 UTC.
        public static double GetOnlineTime(string server) => (DateTime.UtcNow + OnlineTimeOffset - Epoch1900).TotalMilliseconds;

        /// <summary>
        /// This stub checks only once, during the call, against a one-hour tolerance. With an
        /// offset of 2 hours the gap is 2 and the callback runs, and with the default of 0 it never
        /// runs. The toolkit's detector keeps checking at an interval.
        /// </summary>
        public static void StartDetection(Action callback)
        {
            var online = Epoch1900.AddMilliseconds(GetOnlineTime("pool.ntp.org"));
            if (Math.Abs((online - DateTime.UtcNow).TotalHours) > 1)
                callback();
        }
    }
}
