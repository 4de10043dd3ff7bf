/*
 * Carries a screenshot file name with the bytes of the original image and of a resized copy.
 */
namespace Ralleza.Windows.ApiModels
{
    public class ScreenshotFileUploadToInternalApiModel
    {
        public string FileName { get; set; }

        public byte[] OriginBytes { get; set; }

        public byte[] ResizedBytes { get; set; }
    }
}
