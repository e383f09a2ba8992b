using System;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;

namespace PQA_PC
{
    /// <summary>
    /// Lets the reports add images as "base64:..." strings, which MigraDocCore takes only as image sources,
    /// and renders a font family that is not installed in DejaVu Sans instead of one fallback face.
    /// </summary>
    public static class PdfImageBridge
    {
        private static int _imageCount;

        /// <summary>
        /// Sets the image-source implementation and the font resolver; called once at start.
        /// </summary>
        public static void Init()
        {
            if (ImageSource.ImageSourceImpl != null) return;
            ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
            GlobalFontSettings.FontResolver = new InstalledFontResolver();
        }

        public static Image AddImage(this Section section, string image) => section.AddImage(FromString(image));

        public static Image AddImage(this Cell cell, string image) => cell.AddImage(FromString(image));

        private static ImageSource.IImageSource FromString(string image)
        {
            if (!image.StartsWith("base64:")) return ImageSource.FromFile(image);
            var bytes = Convert.FromBase64String(image.Substring("base64:".Length));
            return ImageSource.FromBinary("image" + System.Threading.Interlocked.Increment(ref _imageCount), () => bytes);
        }

        private class InstalledFontResolver : FontResolver
        {
            public InstalledFontResolver()
            {
                NullIfFontNotFound = true;
            }

            public override FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
                => base.ResolveTypeface(familyName, isBold, isItalic) ?? base.ResolveTypeface("DejaVu Sans", isBold, isItalic);
        }
    }
}
