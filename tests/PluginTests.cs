using System;
using System.Drawing;
using System.Reflection;
using FillFromFileEffect;
using PaintDotNet;
using PaintDotNet.Effects;
using Xunit;

public class PluginTests
{
    [Fact]
    public void MenuEntryIsFromFileUnderFillWithItsIcon()
    {
        var effect = new FillFromFileEffectPlugin();
        Assert.Equal(("From File", "Fill", EffectFlags.Configurable, new Size(16, 16)),
            (effect.Name, effect.SubMenuName, effect.Flags, effect.Image!.Size));
    }

    [Fact]
    public void SupportInfoComesFromTheAssembly()
    {
        var support = typeof(FillFromFileEffectPlugin).GetCustomAttribute<PluginSupportInfoAttribute>()!;
        var info = (IPluginSupportInfo)Activator.CreateInstance(support.Type);
        Assert.Equal(("From File", "From File", "The From File developers", new Version(6, 0, 0, 0)),
            (support.DisplayName, info.DisplayName, info.Author, info.Version));
        Assert.StartsWith("Copyright", info.Copyright);
    }
}
