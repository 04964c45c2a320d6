/*
 * Registers a configurable Paint.NET GPU effect in the Fill submenu that draws a picture loaded
 * from disk onto the canvas. The property collection and config UI define five settings.
 * OnSetToken copies them into fields and reloads the file into a Surface, and OnDraw then scales
 * and positions that surface on the device context, either once or tiled through an image brush. A
 * separate help path reads a compressed RTF resource, inflates it with DecompressString and shows
 * it in a modal WinForms dialog whose captions come from user32 string resources when available.
 * PluginSupportInfo supplies the about-box data from assembly attributes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.Effects.Gpu;
using PaintDotNet.IndirectUI;
using PaintDotNet.Rendering;
using PaintDotNet.Imaging;
using PaintDotNet.PropertySystem;
using System.Linq;

namespace FillFromFileEffect
{
    
    /// <summary>
    /// Supplies about-box data, with each string property reading one attribute of this assembly.
    /// That attribute must be present: if it is missing, the cast yields null and the property
    /// access throws.
    /// </summary>
    public class PluginSupportInfo
        : IPluginSupportInfo
    {
        public string Author
        {
            get { return ((AssemblyCopyrightAttribute)this.GetType().Assembly.GetCustomAttribute(typeof(AssemblyCopyrightAttribute))).Copyright; }
        }
        public string Copyright
        {
            // Returns the description attribute's text.
            get { return ((AssemblyDescriptionAttribute)this.GetType().Assembly.GetCustomAttribute(typeof(AssemblyDescriptionAttribute))).Description; }
        }
        public string DisplayName
        {
            get { return ((AssemblyProductAttribute)this.GetType().Assembly.GetCustomAttribute(typeof(AssemblyProductAttribute))).Product; }
        }
        public Version Version
        {
            // Comes from the assembly name, so it follows the assembly version.
            get { return this.GetType().Assembly.GetName().Version; }
        }        
        public Uri WebsiteUri { get { return new Uri("https://plugins.example/pdn"); } } 
    }

    [PluginSupportInfo(typeof(PluginSupportInfo), DisplayName="From File")]
    public class FillFromFileEffectPlugin: PropertyBasedGpuDrawingEffect
    {
        #pragma warning disable CA5392
    
        /// <summary>
        /// Looks up a module already loaded into this process. It does not load one, and returns
        /// zero when the module is absent.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern nint GetModuleHandle(string lpModuleName);

        /// <summary>
        /// Copies a string resource from the module into the buffer and returns the number of
        /// characters copied, or zero when the resource is missing.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int LoadString(nint hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

        /// <summary>
        /// Frees an icon handle. It is used here for the handle made by Bitmap.GetHicon, which the
        /// Icon wrapper does not own.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(nint hIcon);

        /// <summary>
        /// Both controls are set each time the help dialog is built. The link handler relies on the
        /// button existing, which holds because both are created together.
        /// </summary>
        private RichTextBox? rtb_HelpBox;
        private Button? btn_HelpBoxOKButton;

        public static string StaticName
        {
            get
            {
                return "From File";
            }
        }

        public static Image StaticIcon
            => new Bitmap(typeof(FillFromFileEffectPlugin), "FillFromFile.png");

        public static string SubmenuName
        {
            get
            {
                return "Fill";
            }
        }

        /// <summary>
        /// Hands the name, icon and submenu to the base class and marks the effect as having a
        /// settings dialog.
        /// </summary>
        public FillFromFileEffectPlugin()
            : base(StaticName, StaticIcon, SubmenuName, EffectFlags.Configurable)
        {
        }
        
        /// <summary>
        /// Opens a clicked link through the host shell service, then moves focus back to the OK
        /// button.
        /// </summary>
        private void rtb_LinkClicked(object? sender, System.Windows.Forms.LinkClickedEventArgs e)
        {
            Services.GetService<PaintDotNet.AppModel.IShellService>().LaunchUrl(null, e.LinkText!);
            this.btn_HelpBoxOKButton!.Focus();
        }

        /// <summary>
        /// Returns a string from a loaded system module's resource table. It falls back to
        /// defaultText when the module is not loaded or has no string with that id. A string longer
        /// than 1023 characters is cut to fit the 1024-character buffer, which includes the
        /// terminator.
        /// </summary>
        private static String LoadLocalizedString(string libraryName, uint ident, string defaultText)
        {
            nint hModule = GetModuleHandle(libraryName);
            if (hModule != IntPtr.Zero)
            {
            StringBuilder string_buffer = new StringBuilder(1024);
            if (LoadString(hModule, ident, string_buffer, 1024) > 0)
                {
                return string_buffer.ToString();
                }
            else
                {
                return defaultText;
                }
            }
            else
            {
                return defaultText;
            }
        }

        /// <summary>
        /// Reverses a Base64 payload whose first four bytes give the decompressed length in bytes,
        /// read in the machine's byte order. The remaining bytes are a GZip stream, and the result
        /// is decoded as UTF-8.
        /// </summary>
        public static string DecompressString(string compressedText) 
        {
            byte[] bytes = Convert.FromBase64String(compressedText);
            using var ms = new MemoryStream();
            // For example, a prefix of 00 10 00 00 on a little-endian machine means 4096 bytes.
            int msgLength = BitConverter.ToInt32(bytes, 0);
            ms.Write(bytes, 4, bytes.Length - 4);

            var buffer = new byte[msgLength];
            var span = buffer.AsSpan();

            // Rewinds after writing, otherwise GZipStream would start reading at the end and get
            // nothing.
            _ = ms.Seek(0, SeekOrigin.Begin);
            using (var gzip = new GZipStream(ms, CompressionMode.Decompress))
            {
                var pos = 0;
                // Read may return fewer bytes than asked, so the loop keeps filling until the
                // buffer is full. If the stream ends early, the remaining bytes stay zero.
                while (pos < span.Length)
                {
                    var length = gzip.Read(span.Slice(pos));
                    if (length == 0)
                        break;

                    pos += length;
                }
            }

            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Builds and shows a modal help window for the RTF resource named by helpContent, a
        /// manifest resource name like the one set in OnCustomizeConfigUIWindowProperties. The
        /// resource holds Base64 text in the DecompressString format.
        /// </summary>
        private void OnWindowHelpButtonClicked(IWin32Window? owner, string helpContent)
        {
            Assembly thisExe;
            thisExe = Assembly.GetExecutingAssembly();

            string rtfText;

            // The null-forgiving operator assumes the resource exists. A wrong name gives a null
            // stream, and StreamReader then throws.
            using (var resourceStream = thisExe.GetManifestResourceStream(helpContent)!)
            using (var reader = new StreamReader(resourceStream))
                {
                    rtfText = reader.ReadToEnd();
                }
            
            rtfText = DecompressString(rtfText);
            
            // Stays zero when no icon is made. It is freed only after the form is disposed,
            // because the form's icon uses it until then.
            nint iconHandle = 0;
            using (Form mform = new Form())
            {
                // Layout is suspended while the controls are added and resumed once before
                // showing.
                mform.SuspendLayout();
                mform.AutoScaleDimensions = new SizeF(96F, 96F); //Forcing layout with High DPI support. 
                mform.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
                mform.Text = StaticName + " - " + LoadLocalizedString("user32.dll", 808, "Help");
                mform.AutoSize = false;
                // Sizes are in 96-DPI units and scale with the display DPI. The 564 by 392 client
                // area fits the 564 by 350 text box plus a strip for the button at y=359.
                mform.ClientSize = new System.Drawing.Size(564, 392);
                mform.MinimumSize = new System.Drawing.Size(330, 282);
                mform.FormBorderStyle = FormBorderStyle.Sizable;
                mform.ShowInTaskbar = false;
                mform.MinimizeBox = false;
                mform.StartPosition = FormStartPosition.CenterParent;
        
                // StaticIcon builds a new Bitmap on every read, so it is read once; the bitmap is
                // released with the form, and the icon handle made from it after the form.
                using Image iconImage = StaticIcon;
                if (iconImage != null)
                    {
                        iconHandle = ((Bitmap)iconImage).GetHicon();
                        mform.Icon = Icon.FromHandle(iconHandle);
                    }
                else
                    {
                        mform.ShowIcon = false;
                    }
            
                this.btn_HelpBoxOKButton = new Button();
                this.btn_HelpBoxOKButton.AutoSize = true;
                this.btn_HelpBoxOKButton.Text = FillFromFileEffectPlugin.LoadLocalizedString("user32.dll", 800, "OK");
                // Cancel makes a click on the button close the dialog, at which point ShowDialog
                // returns.
                this.btn_HelpBoxOKButton.DialogResult = DialogResult.Cancel;
                this.btn_HelpBoxOKButton.Size = new Size(84, 24);			
                // At x=472 its 84-pixel width ends at 556, eight pixels from the 564-pixel right
                // edge; the anchors keep that gap when the form is resized.
                this.btn_HelpBoxOKButton.Location = new System.Drawing.Point(472, 359);
                this.btn_HelpBoxOKButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
                mform.Controls.Add(this.btn_HelpBoxOKButton);
        
                this.rtb_HelpBox = new RichTextBox();
                this.rtb_HelpBox.Size = new Size(564, 350);			
                this.rtb_HelpBox.Location = new System.Drawing.Point(0,0);
                this.rtb_HelpBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                // URLs in the help text become links that raise rtb_LinkClicked.
                this.rtb_HelpBox.DetectUrls = true;
                this.rtb_HelpBox.WordWrap = true;
                this.rtb_HelpBox.ScrollBars = RichTextBoxScrollBars.ForcedVertical;
                this.rtb_HelpBox.BorderStyle = BorderStyle.None;
                // Keeps the control's current font family but sets the size to 10 points.
                this.rtb_HelpBox.Font = new System.Drawing.Font(this.rtb_HelpBox.SelectionFont!.Name, 10F);
                this.rtb_HelpBox.LinkClicked += new LinkClickedEventHandler(rtb_LinkClicked);
        
                // The box is writable only while the RTF is assigned, then locked so the reader
                // cannot edit it.
                this.rtb_HelpBox.ReadOnly = false;
                this.rtb_HelpBox.Rtf = rtfText;
                this.rtb_HelpBox.ReadOnly = true;
                
                mform.Controls.Add(this.rtb_HelpBox);			
                mform.ResumeLayout();
                // Blocks until the dialog closes; the using block then disposes the form and its
                // controls.
                mform.ShowDialog();
            }
            // Releases the unmanaged handle from GetHicon, which the Icon made by FromHandle does
            // not free.
            DestroyIcon(iconHandle);
        }
        
        /// <summary>
        /// Keys that tie each property to its config-UI control and to the values read in
        /// OnSetToken.
        /// </summary>
        public enum PropertyNames
        {
            FileName,
            Placement,
            Zoom,
            Tiling,
            NearestNeighbor
        }

        protected override PropertyCollection OnCreatePropertyCollection()
        {
            // Property order here sets the order of the default controls, so NearestNeighbor
            // appears above Tiling. Placement spans -1 to 1 on each axis, with a default of 0,0 at
            // the canvas centre. Zoom runs from 0.06 to 16 with a default of 1, and Tiling
            // defaults to None.
            return new PropertyCollection(
                new List<Property>{
                    new StringProperty(PropertyNames.FileName,""),
                    new DoubleVectorProperty(PropertyNames.Placement,
                        new Vector2Double(-0.0,-0.0),
                        new Vector2Double(-1,-1),
                        new Vector2Double(1.0,1.0)),
                    new DoubleProperty(PropertyNames.Zoom, 1.00, 0.06, 16.0),
                    new BooleanProperty(PropertyNames.NearestNeighbor, false),
                    StaticListChoiceProperty.CreateForEnum(
                        PropertyNames.Tiling,
                        tilingOptions.None, false
                    )
                    
                 }             
            );   
        }

        #pragma warning disable CA1822 // Mark members as static
        /// <summary>
        /// Starts from the default controls, then adjusts labels, step sizes and control kinds for
        /// each property.
        /// </summary>
        protected override ControlInfo OnCreateConfigUI(PropertyCollection props)
        {
            ControlInfo configUI = PropertyBasedGpuDrawingEffect.CreateDefaultConfigUI(props);

            configUI.SetPropertyControlValue(PropertyNames.FileName, ControlInfoPropertyNames.DisplayName, "File to load");
            // A file picker filtered to the listed extensions, with all files also allowed. The
            // chosen path reaches OnSetToken as a plain string.
            configUI.SetPropertyControlType(PropertyNames.FileName, PropertyControlType.FilePicker);
            configUI.SetPropertyControlValue(PropertyNames.FileName, ControlInfoPropertyNames.ShowResetButton, false);
            configUI.SetPropertyControlValue(PropertyNames.FileName, ControlInfoPropertyNames.FileTypes, new string[] { "png", "jpg", "gif", "bmp" });
            configUI.SetPropertyControlValue(PropertyNames.FileName, ControlInfoPropertyNames.AllowAllFiles, true);

            configUI.SetPropertyControlValue(PropertyNames.Placement, ControlInfoPropertyNames.DisplayName, "");
            configUI.SetPropertyControlValue(PropertyNames.Placement, ControlInfoPropertyNames.SliderSmallChangeX, 0.05);
            configUI.SetPropertyControlValue(PropertyNames.Placement, ControlInfoPropertyNames.SliderLargeChangeX, 0.25);
            configUI.SetPropertyControlValue(PropertyNames.Placement, ControlInfoPropertyNames.UpDownIncrementX, 0.01);
            configUI.SetPropertyControlValue(PropertyNames.Placement, ControlInfoPropertyNames.SliderSmallChangeY, 0.05);
            configUI.SetPropertyControlValue(PropertyNames.Placement, ControlInfoPropertyNames.SliderLargeChangeY, 0.25);
            configUI.SetPropertyControlValue(PropertyNames.Placement, ControlInfoPropertyNames.UpDownIncrementY, 0.01);
            configUI.SetPropertyControlValue(PropertyNames.Placement, ControlInfoPropertyNames.DecimalPlaces, 3);
            // The blank image shown behind the placement pan control.
            var newImage = ImageResource.FromImage(new Bitmap(typeof(FillFromFileEffectPlugin), "BlankCanvas.png"));
            configUI.SetPropertyControlValue(PropertyNames.Placement, ControlInfoPropertyNames.StaticImageUnderlay, newImage);
            configUI.SetPropertyControlValue(PropertyNames.Placement, ControlInfoPropertyNames.Description, "");
            
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.DisplayName, "Zoom");
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.SliderLargeChange, 0.25);
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.SliderSmallChange, 0.05);
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.UpDownIncrement, 0.01);
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.DecimalPlaces, 3);
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.SliderShowTickMarks, true);
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.Description, "");
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.ShowResetButton, false);

            configUI.SetPropertyControlValue(PropertyNames.NearestNeighbor, ControlInfoPropertyNames.DisplayName, string.Empty);
            // A checkbox takes its caption from Description, so the empty display name leaves only
            // this text.
            configUI.SetPropertyControlValue(PropertyNames.NearestNeighbor, ControlInfoPropertyNames.Description, "Nearest neighbor sampling");
			
			configUI.SetPropertyControlValue(PropertyNames.Tiling, ControlInfoPropertyNames.DisplayName,"");
            
            // The Tiling choice control exists because the property comes from CreateForEnum; each
            // enum value then gets a readable label.
            PropertyControlInfo TP = configUI.FindControlForPropertyName(PropertyNames.Tiling)!;
            TP.SetValueDisplayName(tilingOptions.None,"No Tiling - One copy only");
            TP.SetValueDisplayName(tilingOptions.Tiling,"Tiling - No Mirroring");
            TP.SetValueDisplayName(tilingOptions.VirticalMirror,"Tiling with Vertical Mirror");
            TP.SetValueDisplayName(tilingOptions.HorizontalMirror,"Tiling with Horizontal Mirror");
            TP.SetValueDisplayName(tilingOptions.BothMirror,"Tiling and Mirror Both Directions");

            return configUI;
        }
        #pragma warning restore CA1822 // Mark members as static

        /// <summary>
        /// Sets the dialog title and routes the help button to a custom callback, with the embedded
        /// resource name as its content, before calling the base.
        /// </summary>
        protected override void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
        {
            props[ControlInfoPropertyNames.WindowTitle].Value = "ElvoZa's Fill From File v6.0";
            props[ControlInfoPropertyNames.WindowHelpContentType].Value = WindowHelpContentType.CustomViaCallback;
            props[ControlInfoPropertyNames.WindowHelpContent].Value = "FillFromFileEffect.FillFromFile.rtz";
            base.OnCustomizeConfigUIWindowProperties(props);
        }

        /// <summary>
        /// Declaration order gives values 0 to 4, which OnSetToken stores as a byte and OnDraw
        /// compares by value.
        /// </summary>
        public enum tilingOptions
        {
            None,
            Tiling,
            HorizontalMirror,
            VirticalMirror,
            BothMirror
        }

        /// <summary>
        /// Copied from the token in OnSetToken and read by OnDraw. fileBitmapSource and fileSurface
        /// refer to the same loaded picture, or are null when none is loaded.
        /// </summary>
        private float zoom;
        private Vector2Double placement;
        private byte tilingOption;
        private bool nearestNeighbor;
		private IBitmapSource? fileBitmapSource;
        private Surface? fileSurface;

        protected override void OnSetToken(PropertyBasedEffectConfigToken token)
        {
            // The choice value is the boxed enum, unboxed as int and then narrowed to byte; values
            // 0 to 4 fit.
            this.tilingOption = (byte)(int)((StaticListChoiceProperty)token.GetProperty(PropertyNames.Tiling)!).Value!;
            this.zoom = (float)((DoubleProperty)token.GetProperty(PropertyNames.Zoom)!).Value!;
            this.placement = ((DoubleVectorProperty)token.GetProperty(PropertyNames.Placement)!).Value;
            this.nearestNeighbor = ((BooleanProperty)token.GetProperty(PropertyNames.NearestNeighbor)!).Value;
            
            string fileName = ((StringProperty)token.GetProperty(PropertyNames.FileName)!).Value!;
   
            // The new surface is assigned before the old one is disposed, so the fields never
            // point at a disposed surface. A missing file yields null, and OnDraw then draws
            // nothing. If loading throws, the previous surface is kept.
            Surface? previousSurface = fileSurface;
            fileSurface = this.LoadSurfaceFromFile(fileName);
            fileBitmapSource = fileSurface;
            previousSurface?.Dispose();
            
            base.OnSetToken(token);
        }

        /// <summary>
        /// Draws the picture at Zoom times its size with its centre at Placement, where (-1,-1) is the
        /// canvas's top-left corner and (1,1) its bottom-right; tiling repeats that copy over the canvas.
        /// </summary>
        protected override void OnDraw(DeviceContext dc)
        {
            if (fileBitmapSource == null)
            {
                return;
            }

            // Example: a 200 by 100 picture at zoom 2 on an 800 by 600 canvas with placement (0,0)
            // gives a 400 by 200 rectangle at (200,200), centred. Placement (-1,-1) puts it at
            // (-200,-100), centred on the top-left corner.
            float width = fileBitmapSource.Size.Width * zoom;
            float height = fileBitmapSource.Size.Height * zoom;
            var destination = new RectangleF(
                (float)((placement.X + 1) / 2 * dc.Size.Width) - width / 2,
                (float)((placement.Y + 1) / 2 * dc.Size.Height) - height / 2,
                width, height);
            var interpolationMode = nearestNeighbor ? BitmapInterpolationMode.NearestNeighbor : BitmapInterpolationMode.Linear;

            // With no tiling, the picture is drawn once and may extend past the canvas edges.
            if (tilingOption == (byte)tilingOptions.None)
            {
                dc.DrawImage(fileBitmapSource, destination, interpolationMode);
                return;
            }

            // HorizontalMirror mirrors along X, VirticalMirror along Y and BothMirror along both;
            // plain Tiling wraps in both directions.
            bool mirrorX = tilingOption == (byte)tilingOptions.HorizontalMirror || tilingOption == (byte)tilingOptions.BothMirror;
            bool mirrorY = tilingOption == (byte)tilingOptions.VirticalMirror || tilingOption == (byte)tilingOptions.BothMirror;
            // The brush maps the picture to the destination rectangle and repeats it outward in
            // every direction, so filling the whole canvas tiles it from that one placed copy.
            dc.FillRectangle(new Rectangle(Point.Empty, dc.Size), new ImageBrush(fileBitmapSource, destination,
                mirrorX ? ExtendMode.Mirror : ExtendMode.Wrap, mirrorY ? ExtendMode.Mirror : ExtendMode.Wrap, interpolationMode));
        }

        /// <summary>
        /// Returns null when the path does not exist. Otherwise it loads the file with the first
        /// built-in file type whose options accept the extension, flattens the document and returns
        /// the surface of its single layer.
        /// </summary>
        private Surface? LoadSurfaceFromFile(string filePath)
        {
            string fileExt = Path.GetExtension(filePath);
            if (!File.Exists(filePath))
            {
                return null;
            }

            var loadFileType = this.Services.GetService<PaintDotNet.IFileTypesService>().FileTypes
                .FirstOrDefault(ft => ft.Options.CanLoadExtension(fileExt) && ft.IsBuiltIn)?.GetInstance();

            // An existing file whose extension no built-in type can load throws here, and the
            // exception propagates out of OnSetToken.
            if (loadFileType == null)
            {
                throw new NotSupportedException(fileExt + " is not supported.");
            }

            using var stream = File.OpenRead(filePath);
            using Document doc = loadFileType.Load(stream);
            // Flatten leaves one layer, so index 0 holds the whole image.
            return ((BitmapLayer)doc.Flatten().Layers[0]).Surface;
        }
    
    }
}
