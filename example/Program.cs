// The start: a short program that does Paint.NET's part for the From File effect and no more.
using System;
using System.Reflection;
using FillFromFileEffect;
using PaintDotNet;

var effect = new FillFromFileEffectPlugin();
Console.WriteLine($"Effects > {effect.SubMenuName} > {effect.Name} (icon {effect.Image!.Width}x{effect.Image.Height})");

var support = effect.GetType().GetCustomAttribute<PluginSupportInfoAttribute>()!;
var info = (IPluginSupportInfo)Activator.CreateInstance(support.Type);
Console.WriteLine($"{support.DisplayName}: {info.DisplayName} {info.Version}, by {info.Author}, {info.Copyright}, {info.WebsiteUri}");
