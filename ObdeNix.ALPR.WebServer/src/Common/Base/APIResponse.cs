namespace ObdeNix.Common.Base
{
    /// <summary>
    /// Answer of the host application to a wrapper message
    /// </summary>
    public class APIResponse
    {
        /// <summary>
        /// Request succeeded
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Message of the answer
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Data of the answer
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="success"></param>
        /// <param name="message"></param>
        public APIResponse(bool success, string message)
        {
            // Data is not set here and stays null until the caller assigns it.
            Success = success;
            Message = message;
        }
    }
}
