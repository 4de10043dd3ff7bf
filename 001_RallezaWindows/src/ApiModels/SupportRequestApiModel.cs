/*
 * Carries a support request's subject, description and operating system name, along with a
 * diagnostics blob path.
 */
namespace Ralleza.Windows.ApiModels
{
    public class SupportRequestApiModel
    {
        public string Subject { get; set; }
        public string Description { get; set; }
        public string DiagnosticsBlobPath { get; set; }
        public string OSName { get; set; }
    }
}
