/*
 * Wraps an operation's outcome as a success flag plus an error message, with a generic variant
 * that also carries a value.
 */
namespace Ralleza.Windows.ApiModels
{
    public class ApiResult
    {
        public string ErrorMessage { get; set; }
        public bool Succeeded { get; set; }

        /// <summary>
        /// Each read builds a new instance, so a caller that changes the result affects no one
        /// else.
        /// </summary>
        public static ApiResult Successfull =>
            new ApiResult
            {
                Succeeded = true
            };

        /// <summary>
        /// Succeeded stays false, so every result built here reads as failed.
        /// </summary>
        public static ApiResult WithError(string err) =>
            new ApiResult
            {
                ErrorMessage = err
            };
    }

    public class ApiResult<T> : ApiResult
    {
        public T Value { get; set; }
    }
}
