/*
 * These tests draw a 2x2 four-colour picture through the effect onto small canvases and read each
 * canvas back as rows of letters. They check placement, zoom, tiling, mirroring, sampling and
 * failures. Picture writes the test image to a temporary file. Draw sets every property and passes
 * them as a token, then renders; a test can hand it one effect to reuse across calls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using FillFromFileEffect;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.Rendering;
using Xunit;

public class DrawTests
{
    // Canvas pixels as letters: . transparent, R G B Y the picture's red, green, blue and yellow, ? anything else.
    private static readonly int[] Colors = [0, Color.Red.ToArgb(), Color.Lime.ToArgb(), Color.Blue.ToArgb(), Color.Yellow.ToArgb()];

    /// <summary>A 2x2 picture, red and green above blue and yellow.</summary>
    private static string Picture(string extension = ".png")
    {
        // The extension only changes the file name, since the data is always PNG. A ".txt" file
        // therefore holds a valid picture, and only its extension is refused.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        using var bitmap = new Bitmap(2, 2);
        // For i from 0 to 3, x is i % 2 and y is i / 2. So i = 2 puts blue at (0, 1), which gives
        // R G over B Y.
        for (int i = 0; i < 4; i++)
            bitmap.SetPixel(i % 2, i / 2, Color.FromArgb(Colors[i + 1]));
        bitmap.Save(path, ImageFormat.Png);
        return path;
    }

    private static string Draw(string file, int width, int height, double x = 0, double y = 0, double zoom = 1,
        string tiling = "None", bool nearest = true, FillFromFileEffectPlugin? effect = null)
    {
        effect ??= new FillFromFileEffectPlugin();
        var props = effect.CreatePropertyCollection();
        props["FileName"].Value = file;
        props["Placement"].Value = new Vector2Double(x, y);
        props["Zoom"].Value = zoom;
        props["Tiling"].Value = Enum.Parse(typeof(FillFromFileEffectPlugin.tilingOptions), tiling);
        props["NearestNeighbor"].Value = nearest;
        effect.SetToken(new PropertyBasedEffectConfigToken(props));
        using var canvas = new Bitmap(width, height);
        effect.Draw(canvas);
        // IndexOf gives -1 for a colour not in Colors, and (-1 + 6) % 6 = 5 picks '?'. Indexes 0
        // to 4 pick ".RGBY". Rows are joined with "/".
        return string.Join("/", Enumerable.Range(0, height).Select(row => new string(Enumerable.Range(0, width)
            .Select(column => ".RGBY?"[(Array.IndexOf(Colors, canvas.GetPixel(column, row).ToArgb()) + 6) % 6]).ToArray())));
    }

    [Fact]
    public void PlacementAndZoomPutOneCopy()
    {
        var picture = Picture();
        var effect = new FillFromFileEffectPlugin();
        // Placement (0, 0) centres the copy. Each unit moves it by half the canvas: on 6x4, (-1,
        // -1) shifts by 3 and 2, so the 4x4 zoomed copy starts at (-2, -2) and only yellow shows.
        // In the same way, (1, 1) moves the 2x2 copy from (2, 1) to (5, 3).
        Assert.Equal("....../..RG../..BY../......", Draw(picture, 6, 4, effect: effect));
        // The private field is read by reflection to keep the surface from the first load.
        var firstSurface = (Surface)typeof(FillFromFileEffectPlugin).GetField("fileSurface", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(effect)!;
        // Each new setting loads the picture again, and the copy it replaces is released.
        Assert.Equal("YY..../YY..../....../......", Draw(picture, 6, 4, -1, -1, 2, effect: effect));
        // System.Drawing throws ArgumentException when a disposed Bitmap is asked for its Width,
        // so this proves the first surface was disposed.
        Assert.Throws<ArgumentException>(() => firstSurface.Bitmap.Width);
        Assert.Equal("....../....../....../.....R", Draw(picture, 6, 4, 1, 1, effect: effect));
    }

    /// <summary>
    /// On 4x4 the copy sits at columns and rows 1 to 2. Column 0 and row 0 come from the
    /// neighbouring copies, so with plain tiling the first row is the bottom row again: YBYB.
    /// </summary>
    [Theory]
    [InlineData("Tiling", "YBYB/GRGR/YBYB/GRGR")]
    [InlineData("HorizontalMirror", "BBYY/RRGG/BBYY/RRGG")]
    [InlineData("VirticalMirror", "GRGR/GRGR/YBYB/YBYB")]
    [InlineData("BothMirror", "RRGG/RRGG/BBYY/BBYY")]
    public void TilingRepeatsTheCopyOverTheCanvas(string tiling, string expected)
        => Assert.Equal(expected, Draw(Picture(), 4, 4, tiling: tiling));

    [Theory]
    [InlineData("None")]
    [InlineData("Tiling")]
    public void SmoothSamplingBlendsWhereNearestDoesNot(string tiling)
    {
        var picture = Picture();
        // Zoom 4 makes an 8x8 copy that covers the canvas exactly. Nearest sampling yields only
        // the four colours, while linear sampling blends where the colour blocks meet.
        Assert.DoesNotContain("?", Draw(picture, 8, 8, zoom: 4, tiling: tiling));
        Assert.Contains("?", Draw(picture, 8, 8, zoom: 4, tiling: tiling, nearest: false));
    }

    [Fact]
    public void NoFileChosenDrawsNothing()
        => Assert.Equal("..../..../..../....", Draw("", 4, 4, tiling: "Tiling"));

    [Fact]
    public void UnsupportedExtensionIsNamed()
        => Assert.Equal(".txt is not supported.", Assert.Throws<NotSupportedException>(() => Draw(Picture(".txt"), 4, 4)).Message);
}
