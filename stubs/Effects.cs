// Stand-in for Paint.NET's effect base classes: what a property-based GPU effect overrides, and
// the calls with which the host drives it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.Effects
{
    public enum EffectFlags { None, Configurable }

    public class PropertyBasedEffectConfigToken(PropertyCollection properties)
    {
        public Property? GetProperty(object name) => properties.FirstOrDefault(p => p.Name == name.ToString());
    }
}

namespace PaintDotNet.Effects.Gpu
{
    public abstract class PropertyBasedGpuDrawingEffect(string name, Image? image, string? subMenuName, EffectFlags flags)
    {
        public string Name { get; } = name;
        public Image? Image { get; } = image;
        public string? SubMenuName { get; } = subMenuName;
        public EffectFlags Flags { get; } = flags;
        public IServiceProvider Services { get; set; } = new HostServices();

        // The host's calls.
        public PropertyCollection CreatePropertyCollection() => OnCreatePropertyCollection();
        public ControlInfo CreateConfigUI(PropertyCollection props) => OnCreateConfigUI(props);
        public PropertyCollection CreateWindowProperties()
        {
            var props = new PropertyCollection([
                new Property(ControlInfoPropertyNames.WindowTitle, Name),
                new Property(ControlInfoPropertyNames.WindowHelpContentType, WindowHelpContentType.None),
                new Property(ControlInfoPropertyNames.WindowHelpContent, "")]);
            OnCustomizeConfigUIWindowProperties(props);
            return props;
        }

        /// <summary>The Help button: calls the effect's own OnWindowHelpButtonClicked with the help content.</summary>
        public void ShowHelp(IWin32Window? owner)
            => GetType().GetMethod("OnWindowHelpButtonClicked", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(this, [owner, CreateWindowProperties()[ControlInfoPropertyNames.WindowHelpContent].Value]);

        public void SetToken(PropertyBasedEffectConfigToken token) => OnSetToken(token);
        /// <summary>
        /// Draw hands OnDraw a context that paints straight into the caller's bitmap. In Paint.NET,
        /// OnDraw gets a Direct2D device context from the host instead.
        /// </summary>
        public void Draw(Bitmap canvas) => OnDraw(new DeviceContext(canvas));

        public static ControlInfo CreateDefaultConfigUI(IEnumerable<Property> props) => new(props);

        protected abstract PropertyCollection OnCreatePropertyCollection();
        protected virtual ControlInfo OnCreateConfigUI(PropertyCollection props) => CreateDefaultConfigUI(props);
        protected virtual void OnCustomizeConfigUIWindowProperties(PropertyCollection props) { }
        protected virtual void OnSetToken(PropertyBasedEffectConfigToken token) { }
        protected abstract void OnDraw(DeviceContext dc);
    }
}
