/*
 * These tests check what the host reads from the effect without drawing. They cover the menu
 * entry, the support info created from the attribute's type, the dialog's controls and window
 * properties, and the help window. A timer finds that window among the open forms, reads it and
 * closes it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FillFromFileEffect;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using Xunit;

public class PluginTests
{
    [Fact]
    public void MenuEntryIsFromFileUnderFillWithItsIcon()
    {
        var effect = new FillFromFileEffectPlugin();
        // One tuple compares the name, submenu, flags and icon size in a single assertion.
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

    [Fact]
    public void DialogHasTheControlsAndAHelpResource()
    {
        var effect = new FillFromFileEffectPlugin();
        var controls = effect.CreateConfigUI(effect.CreatePropertyCollection()).Controls;
        // ControlInfo builds one control per property in collection order, so this is the order
        // the effect declares them.
        Assert.Equal(["FileName", "Placement", "Zoom", "NearestNeighbor", "Tiling"], controls.Select(c => c.Property.Name));
        Assert.Equal(PropertyControlType.FilePicker, controls[0].ControlType);
        // The list holds one name per built-in file type, without the dot. The jpg type's .jpeg is
        // not in it.
        Assert.Equal(["png", "jpg", "gif", "bmp"], (string[])controls[0].ControlValues[ControlInfoPropertyNames.FileTypes]);
        Assert.NotNull(((ImageResource)controls[1].ControlValues[ControlInfoPropertyNames.StaticImageUnderlay]).Image);
        Assert.Equal("Tiling and Mirror Both Directions", controls[4].ValueDisplayNames[FillFromFileEffectPlugin.tilingOptions.BothMirror]);

        var window = effect.CreateWindowProperties();
        Assert.Equal("ElvoZa's Fill From File v6.0", window[ControlInfoPropertyNames.WindowTitle].Value);
        Assert.Equal(WindowHelpContentType.CustomViaCallback, window[ControlInfoPropertyNames.WindowHelpContentType].Value);
        // The help content is the name of a manifest resource, and a null stream would mean the
        // plug-in assembly has no such resource.
        Assert.NotNull(typeof(FillFromFileEffectPlugin).Assembly.GetManifestResourceStream((string)window[ControlInfoPropertyNames.WindowHelpContent].Value!));
    }

    [Fact]
    public void HelpButtonOpensTheHelpWindow()
    {
        string? title = null, text = null, button = null;
        // A Windows Forms timer ticks on this thread only while messages are pumped. The asserts
        // below rely on ShowHelp returning only after its window has closed. The timer polls every
        // 100 ms until a form is open.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            var form = Application.OpenForms.Cast<Form>().FirstOrDefault();
            // If the window is not open yet, the next tick tries again.
            if (form == null)
                return;
            // The timer is stopped first so that it does not tick again while the form closes.
            timer.Stop();
            (title, text, button) = (form.Text, form.Controls.OfType<RichTextBox>().Single().Text, form.Controls.OfType<Button>().Single().Text);
            // Closing the form lets ShowHelp return to the asserts.
            form.Close();
        };
        timer.Start();
        new FillFromFileEffectPlugin().ShowHelp(null);
        Assert.Equal(("From File - Help", "OK"), (title, button));
        // The text must begin with the title line and then the description, and only that start is
        // checked.
        Assert.StartsWith("From File\nFills the canvas with a picture read from a file.", text);
    }
}
