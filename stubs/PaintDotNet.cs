// Stand-in for Paint.NET's plug-in API: the support info, the services that the host hands an
// effect, and the file types and documents it loads pictures with (read with System.Drawing).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PaintDotNet.AppModel;
using PaintDotNet.Imaging;

namespace PaintDotNet
{
    public interface IPluginSupportInfo
    {
        string Author { get; }
        string Copyright { get; }
        string DisplayName { get; }
        Version Version { get; }
        Uri WebsiteUri { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginSupportInfoAttribute(Type type) : Attribute
    {
        public Type Type { get; } = type;
        public string? DisplayName { get; set; }
    }

    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider services) => (T)services.GetService(typeof(T));
    }

    /// <summary>The services that the host hands each effect.</summary>
    public sealed class HostServices : IServiceProvider
    {
        public object? GetService(Type serviceType)
            => serviceType == typeof(IFileTypesService) ? new FileTypesService()
                : serviceType == typeof(IShellService) ? new ShellService() : null;
    }

    /// <summary>There is no browser here: the address that the effect asks to open is printed.</summary>
    public sealed class ShellService : IShellService
    {
        public void LaunchUrl(IWin32Window? owner, string url) => Console.WriteLine("Open " + url);
    }

    public interface IFileTypesService
    {
        IEnumerable<FileTypeInfo> FileTypes { get; }
    }

    /// <summary>The host's built-in file types, the ones that the dialog lists.</summary>
    public sealed class FileTypesService : IFileTypesService
    {
        public IEnumerable<FileTypeInfo> FileTypes { get; } =
            new[] { new[] { ".png" }, [".jpg", ".jpeg"], [".gif"], [".bmp"] }
                .Select(extensions => new FileTypeInfo(new FileTypeOptions(extensions))).ToArray();
    }

    public sealed class FileTypeInfo(FileTypeOptions options)
    {
        public FileTypeOptions Options { get; } = options;
        public bool IsBuiltIn => true;
        public FileType GetInstance() => new();
    }

    public sealed class FileTypeOptions(string[] loadExtensions)
    {
        public bool CanLoadExtension(string extension) => loadExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
    }

    public sealed class FileType
    {
        /// <summary>Reads the picture into a one-layer document that no longer needs the stream.</summary>
        public Document Load(Stream input)
        {
            using var image = new Bitmap(input);
            return new Document([new BitmapLayer(new Surface(new Bitmap(image)))]);
        }
    }

    public sealed class Document(List<BitmapLayer> layers) : IDisposable
    {
        public List<BitmapLayer> Layers { get; } = layers;

        /// <summary>Merges the layers, the first at the bottom, into a new one-layer document.</summary>
        public Document Flatten()
        {
            var merged = new Bitmap(Layers[0].Surface.Size.Width, Layers[0].Surface.Size.Height);
            using (var graphics = Graphics.FromImage(merged))
            {
                foreach (var layer in Layers)
                    graphics.DrawImage(layer.Surface.Bitmap, new Rectangle(Point.Empty, merged.Size));
            }
            return new Document([new BitmapLayer(new Surface(merged))]);
        }

        public void Dispose() => Layers.ForEach(layer => layer.Surface.Dispose());
    }

    public sealed class BitmapLayer(Surface surface)
    {
        public Surface Surface { get; } = surface;
    }

    public sealed class Surface(Bitmap bitmap) : IBitmapSource, IDisposable
    {
        public Bitmap Bitmap { get; } = bitmap;
        public Size Size => Bitmap.Size;
        public void Dispose() => Bitmap.Dispose();
    }

    public sealed class ImageResource(Image image)
    {
        public Image Image { get; } = image;
        public static ImageResource FromImage(Image image) => new(image);
    }
}

namespace PaintDotNet.AppModel
{
    public interface IShellService
    {
        void LaunchUrl(IWin32Window? owner, string url);
    }
}

namespace PaintDotNet.Imaging
{
    /// <summary>A picture that the device context can draw.</summary>
    public interface IBitmapSource
    {
        Size Size { get; }
        Bitmap Bitmap { get; }
    }
}

namespace PaintDotNet.Rendering
{
    public readonly struct Vector2Double(double x, double y)
    {
        public double X { get; } = x;
        public double Y { get; } = y;
        public override string ToString() => $"({X}, {Y})";
    }
}
