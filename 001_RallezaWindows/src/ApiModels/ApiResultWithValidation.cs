/*
 * Reports an outcome as a success flag plus a collection of validation errors, with a generic
 * variant that also carries a value.
 */
using System.Collections.Generic;

namespace Ralleza.Windows.ApiModels
{
    public class ApiResultWithValidation
    {
        public IEnumerable<ValidationError> Errors { get; set; }

        public bool Succeded { get; set; }

        /// <summary>
        /// Errors stays null on results built here.
        /// </summary>
        public static ApiResultWithValidation Successfull =>
            new ApiResultWithValidation
            {
                Succeded = true
            };

        /// <summary>
        /// A null argument becomes an empty list, so Errors is never null on this path, while
        /// Succeded stays false.
        /// </summary>
        public static ApiResultWithValidation WithErrors(IReadOnlyCollection<ValidationError> errors = null) =>
            new ApiResultWithValidation
            {
                Errors = errors ?? new List<ValidationError>()
            };
    }

    public class ApiResultWithValidation<T> : ApiResultWithValidation
    {
        public T Value { get; set; }
    }
}
