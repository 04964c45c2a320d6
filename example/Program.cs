// The start: a short program that does Paint.NET's part for the From File effect and no more.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using FillFromFileEffect;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using PaintDotNet.Rendering;

// The one instance serves every path below, so the help, the drawing and the listing all read the
// same effect.
var effect = new FillFromFileEffectPlugin();
// With no arguments FirstOrDefault gives null and this is skipped. ShowHelp is passed no owner
// window.
if (args.FirstOrDefault() == "help")
{
    effect.ShowHelp(null);
    return 0;
}

// Given a picture, an output PNG, the canvas size and optionally placement x and y, zoom, tiling and
// nearest neighbour, the settings are set as the dialog would and the canvas is drawn and saved.
if (args.Length >= 4)
{
    // A fresh collection holds the defaults. The default placement is read first so that a missing
    // x or y keeps its default coordinate. For example, with five arguments ending in 0.2, X
    // becomes 0.2 and Y stays at its default.
    var props = effect.CreatePropertyCollection();
    var placement = (Vector2Double)props["Placement"].Value!;
    props["FileName"].Value = args[0];
    props["Placement"].Value = new Vector2Double(args.Length > 4 ? double.Parse(args[4]) : placement.X, args.Length > 5 ? double.Parse(args[5]) : placement.Y);
    if (args.Length > 6)
        props["Zoom"].Value = double.Parse(args[6]);
    if (args.Length > 7)
        props["Tiling"].Value = ((StaticListChoiceProperty)props["Tiling"]).ValueChoices.Single(choice => choice.ToString() == args[7]);
    if (args.Length > 8)
        props["NearestNeighbor"].Value = bool.Parse(args[8]);
    // A new Bitmap starts fully transparent, so pixels the effect leaves alone stay transparent in
    // the PNG.
    using var canvas = new Bitmap(int.Parse(args[2]), int.Parse(args[3]));
    try
    {
        // SetToken must come before Draw, because the effect takes its settings from the token in
        // OnSetToken. A new token makes it load the picture again, as DrawTests checks.
        effect.SetToken(new PropertyBasedEffectConfigToken(props));
        effect.Draw(canvas);
    }
    catch (Exception e)
    {
        // A failure in loading or drawing is printed with exit code 1 and no PNG is written. An
        // unsupported extension, for example, reads ".txt is not supported.".
        Console.Error.WriteLine("Error: " + e.Message);
        return 1;
    }
    canvas.Save(args[1], ImageFormat.Png);
    return 0;
}

// With fewer than four arguments, what the host would show is printed instead: the menu place, the
// support info, the dialog and its controls.
Console.WriteLine($"Effects > {effect.SubMenuName} > {effect.Name} (icon {effect.Image!.Width}x{effect.Image.Height})");

// The attribute names the support-info type, which is created through its parameterless
// constructor.
var support = effect.GetType().GetCustomAttribute<PluginSupportInfoAttribute>()!;
var info = (IPluginSupportInfo)Activator.CreateInstance(support.Type);
Console.WriteLine($"{support.DisplayName}: {info.DisplayName} {info.Version}, by {info.Author}, {info.Copyright}, {info.WebsiteUri}");

var window = effect.CreateWindowProperties();
// The dialog gets a Help button only when the help content type is anything but None.
var helpButton = (WindowHelpContentType)window[ControlInfoPropertyNames.WindowHelpContentType].Value! != WindowHelpContentType.None;
Console.WriteLine($"\nDialog \"{window[ControlInfoPropertyNames.WindowTitle].Value}\"{(helpButton ? " with a Help button" : "")}");
// A fresh collection is used, so each control is listed with its default value.
foreach (var control in effect.CreateConfigUI(effect.CreatePropertyCollection()).Controls)
{
    // Only double and vector properties have a range. Vector2Double prints as "(x, y)".
    var range = control.Property switch
    {
        DoubleProperty p => $", from {p.MinValue} to {p.MaxValue}",
        DoubleVectorProperty p => $", from {p.MinValue} to {p.MaxValue}",
        _ => ""
    };
    Console.WriteLine($"{control.Property.Name}: {control.ControlType}, default {control.Property.DefaultValue}{range}");
    foreach (var setting in control.ControlValues)
    {
        // A file-type list is joined with commas, and an image underlay is reduced to its size.
        // Any other value prints through its ToString.
        Console.WriteLine($"    {setting.Key}: " + setting.Value switch
        {
            string[] list => string.Join(", ", list),
            ImageResource image => $"a {image.Image.Width}x{image.Image.Height} picture",
            var value => value
        });
    }
    // These are the drop-down choices' display names, keyed by enum value.
    foreach (var choice in control.ValueDisplayNames)
        Console.WriteLine($"    {choice.Key}: {choice.Value}");
}
return 0;
