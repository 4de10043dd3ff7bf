/*
 * Pairs an identifier with a rule text, both held as strings.
 */
namespace Ralleza.Windows.ApiModels
{
    public class ApiScreenshotBlurRule
    {
        public string Id { get; set; }
        public string Rule { get; set; }
    }
}
