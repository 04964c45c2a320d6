// Stand-in for Paint.NET's IndirectUI: the dialog description that an effect customizes and the
// host builds its settings window from. It keeps what the effect sets for the host to read back.
using System.Collections.Generic;
using System.Linq;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.IndirectUI
{
    public enum ControlInfoPropertyNames
    {
        DisplayName, Description, ShowResetButton, FileTypes, AllowAllFiles, DecimalPlaces,
        SliderSmallChange, SliderLargeChange, UpDownIncrement, SliderShowTickMarks,
        SliderSmallChangeX, SliderLargeChangeX, UpDownIncrementX,
        SliderSmallChangeY, SliderLargeChangeY, UpDownIncrementY, StaticImageUnderlay,
        WindowTitle, WindowHelpContentType, WindowHelpContent
    }

    public enum PropertyControlType { TextBox, FilePicker, CheckBox, Slider, PanAndSlider, DropDown }

    public enum WindowHelpContentType { None, CustomViaCallback }

    public sealed class ControlInfo(IEnumerable<Property> properties)
    {
        public List<PropertyControlInfo> Controls { get; } = properties.Select(p => new PropertyControlInfo(p)).ToList();

        public PropertyControlInfo? FindControlForPropertyName(object propertyName)
            => Controls.FirstOrDefault(c => c.Property.Name == propertyName.ToString());

        public void SetPropertyControlValue(object propertyName, ControlInfoPropertyNames controlPropertyName, object value)
            => FindControlForPropertyName(propertyName)!.ControlValues[controlPropertyName] = value;

        public void SetPropertyControlType(object propertyName, PropertyControlType controlType)
            => FindControlForPropertyName(propertyName)!.ControlType = controlType;
    }

    public sealed class PropertyControlInfo(Property property)
    {
        public Property Property { get; } = property;

        public PropertyControlType ControlType { get; set; } = property switch
        {
            StringProperty => PropertyControlType.TextBox,
            BooleanProperty => PropertyControlType.CheckBox,
            DoubleVectorProperty => PropertyControlType.PanAndSlider,
            StaticListChoiceProperty => PropertyControlType.DropDown,
            _ => PropertyControlType.Slider
        };

        public Dictionary<ControlInfoPropertyNames, object> ControlValues { get; } = new();
        public Dictionary<object, string> ValueDisplayNames { get; } = new();

        public void SetValueDisplayName(object value, string displayName) => ValueDisplayNames[value] = displayName;
    }
}
