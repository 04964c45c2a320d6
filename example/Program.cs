// The start: a short program that does Paint.NET's part for the From File effect and no more.
using System;
using System.Linq;
using System.Reflection;
using FillFromFileEffect;
using PaintDotNet;
using PaintDotNet.IndirectUI;

var effect = new FillFromFileEffectPlugin();
if (args.FirstOrDefault() == "help")
{
    effect.ShowHelp(null);
    return;
}

Console.WriteLine($"Effects > {effect.SubMenuName} > {effect.Name} (icon {effect.Image!.Width}x{effect.Image.Height})");

var support = effect.GetType().GetCustomAttribute<PluginSupportInfoAttribute>()!;
var info = (IPluginSupportInfo)Activator.CreateInstance(support.Type);
Console.WriteLine($"{support.DisplayName}: {info.DisplayName} {info.Version}, by {info.Author}, {info.Copyright}, {info.WebsiteUri}");

var window = effect.CreateWindowProperties();
var helpButton = (WindowHelpContentType)window[ControlInfoPropertyNames.WindowHelpContentType].Value! != WindowHelpContentType.None;
Console.WriteLine($"\nDialog \"{window[ControlInfoPropertyNames.WindowTitle].Value}\"{(helpButton ? " with a Help button" : "")}");
foreach (var control in effect.CreateConfigUI(effect.CreatePropertyCollection()).Controls)
{
    var range = control.Property switch
    {
        PaintDotNet.PropertySystem.DoubleProperty p => $", from {p.MinValue} to {p.MaxValue}",
        PaintDotNet.PropertySystem.DoubleVectorProperty p => $", from {p.MinValue} to {p.MaxValue}",
        _ => ""
    };
    Console.WriteLine($"{control.Property.Name}: {control.ControlType}, default {control.Property.DefaultValue}{range}");
    foreach (var setting in control.ControlValues)
    {
        Console.WriteLine($"    {setting.Key}: " + setting.Value switch
        {
            string[] list => string.Join(", ", list),
            ImageResource image => $"a {image.Image.Width}x{image.Image.Height} picture",
            var value => value
        });
    }
    foreach (var choice in control.ValueDisplayNames)
        Console.WriteLine($"    {choice.Key}: {choice.Value}");
}
