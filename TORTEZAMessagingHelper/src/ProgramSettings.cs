using System.Drawing.Imaging;

namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// Settings of the RTF to HTML conversion: how the pictures of an RTF body are named and in
    /// which format.
    /// </summary>
    public class ProgramSettings
    {
        public string ImageFileNamePattern { get; set; } = "{0}{1}";
        public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;
    }
}
