// Stand-in for Paint.NET's property system: the settings an effect declares and the host edits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PaintDotNet.Rendering;

namespace PaintDotNet.PropertySystem
{
    public class Property(object name, object? defaultValue)
    {
        public string Name { get; } = name.ToString();
        public object? DefaultValue { get; } = defaultValue;
        public object? Value { get; set; } = defaultValue;
    }

    public class Property<T>(object name, T defaultValue) : Property(name, defaultValue)
    {
        public new T Value { get => (T)base.Value!; set => base.Value = value; }
    }

    public class ScalarProperty<T>(object name, T defaultValue, T minValue, T maxValue) : Property<T>(name, defaultValue)
    {
        public T MinValue { get; } = minValue;
        public T MaxValue { get; } = maxValue;
    }

    public sealed class StringProperty(object name, string defaultValue) : Property<string>(name, defaultValue);

    public sealed class BooleanProperty(object name, bool defaultValue) : Property<bool>(name, defaultValue);

    public sealed class DoubleProperty(object name, double defaultValue, double minValue, double maxValue)
        : ScalarProperty<double>(name, defaultValue, minValue, maxValue);

    public sealed class DoubleVectorProperty(object name, Vector2Double defaultValue, Vector2Double minValue, Vector2Double maxValue)
        : ScalarProperty<Vector2Double>(name, defaultValue, minValue, maxValue);

    public sealed class StaticListChoiceProperty(object name, object[] valueChoices, object defaultValue) : Property(name, defaultValue)
    {
        public object[] ValueChoices { get; } = valueChoices;

        public static StaticListChoiceProperty CreateForEnum<T>(object name, T defaultValue, bool sortChoices) where T : Enum
        {
            var choices = Enum.GetValues(typeof(T)).Cast<object>();
            return new(name, (sortChoices ? choices.OrderBy(c => c.ToString()) : choices).ToArray(), defaultValue);
        }
    }

    public sealed class PropertyCollection(IEnumerable<Property> properties) : IEnumerable<Property>
    {
        private readonly List<Property> properties = properties.ToList();

        public Property this[object name] => properties.First(p => p.Name == name.ToString());
        public IEnumerator<Property> GetEnumerator() => properties.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
