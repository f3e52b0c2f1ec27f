// Stand-in for BepInEx.Configuration's entries, definitions, descriptions, value ranges and the
// text form of values.
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Each entry keeps one boxed value that a setter clamps to its range and compares with the old
    /// one before raising SettingChanged, and its text form goes out and comes back in through
    /// TomlTypeConverter.
    /// </summary>
    public sealed record ConfigDefinition(string Section, string Key);

    public class ConfigDescription
    {
        /// <summary>
        /// The tags argument is dropped here, whereas BepInEx keeps it as the description's Tags.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// Any pair is taken here, whereas BepInEx throws when the minimum is not below the
        /// maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() =>
            "# Acceptable value range: From " + TomlTypeConverter.ConvertToString(MinValue, typeof(T)) +
            " to " + TomlTypeConverter.ConvertToString(MaxValue, typeof(T));
    }

    public abstract class ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private object _value;

        internal ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            _file = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = _value = defaultValue;
            Description = description;
        }

        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }

        /// <summary>Setting it clamps to the range, fires SettingChanged when the value changes and saves if the file says so.</summary>
        public object BoxedValue
        {
            get => _value;
            set { if (Set(value)) { if (_file.SaveOnConfigSet) _file.Save(); } }
        }

        public event EventHandler SettingChanged;

        private bool Set(object value)
        {
            value = Description.AcceptableValues?.Clamp(value) ?? value;
            if (Equals(value, _value)) return false;
            _value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Takes a value read from the file; one that can't be read leaves the entry as it is.</summary>
        internal void Load(string text)
        {
            // Only these three exceptions are caught, and the value is dropped silently; BepInEx
            // catches any exception here and logs a warning that the value was ignored.
            try { Set(TomlTypeConverter.ConvertToValue(text, SettingType)); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
        }

        internal string Serialized() => TomlTypeConverter.ConvertToString(_value, SettingType);

        internal void WriteComments(StringBuilder text)
        {
            text.AppendLine("## " + Description.Description)
                .AppendLine("# Setting type: " + SettingType.Name)
                .AppendLine("# Default value: " + TomlTypeConverter.ConvertToString(DefaultValue, SettingType));
            if (Description.AcceptableValues != null) text.AppendLine(Description.AcceptableValues.ToDescriptionString());
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) { }

        public T Value
        {
            get => (T)BoxedValue;
            set => BoxedValue = value;
        }
    }

    /// <summary>Values as the file writes them: invariant culture; floats in .NET's shortest form that reads back the same.</summary>
    public static class TomlTypeConverter
    {
        /// <summary>
        /// Strings are written as they are and read back unchanged, whereas BepInEx escapes them
        /// when writing and unescapes them when reading.
        /// </summary>
        public static string ConvertToString(object value, Type valueType) => value switch
        {
            bool flag => flag ? "true" : "false",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? ""
        };

        public static object ConvertToValue(string value, Type valueType) => valueType.IsEnum
            ? Enum.Parse(valueType, value, true)
            : Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
    }
}
