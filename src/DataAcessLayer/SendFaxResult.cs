/*
 * Describes the outcome of sending a fax. The factories produce either a success with Error left
 * null or a failure carrying an error object, and private setters keep both values fixed after
 * creation. SendFaxErrorResponse holds a failure's text fields, each string defaulting to empty.
 */
using System.Collections.Generic;

namespace velneTo.DataAcessLayer
{
    public class SendFaxResult
    {
        public bool IsSuccess { get; private set; }
        public SendFaxErrorResponse? Error { get; private set; }

        public static SendFaxResult Success()
        {
            return new SendFaxResult
            {
                IsSuccess = true
            };
        }

        public static SendFaxResult Failure(SendFaxErrorResponse error)
        {
            return new SendFaxResult
            {
                IsSuccess = false,
                Error = error
            };
        }
    }

    public class SendFaxErrorResponse
    {
        public string ConfirmationNumber { get; set; } = string.Empty;
        public string RecipientName { get; set; } = string.Empty;
        public string FaxNumber { get; set; } = string.Empty;
        public string StatusMessage { get; set; } = string.Empty;
        public string ErrorDetail { get; set; } = string.Empty;
        /// <summary>
        /// The list starts with one empty-string entry rather than being empty, so its Count is 1
        /// until the list is replaced.
        /// </summary>
        public List<string> PossibleSolutions { get; set; } = new() { "" };
    }
}
