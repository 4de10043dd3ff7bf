namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// One server-side validation failure, shown to the user as ErrorMessage.
    /// </summary>
    public class ValidationError
    {
        public string PropertyName { get; set; }

        public string ErrorMessage { get; set; }
    }
}
