namespace PriraTor.Connectors.Google.Drive.Library
{
    /// <summary>
    /// Outcome of a client call: Success, or the ErrorMessage that tells why it failed.
    /// </summary>
    public class ClientResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ClientResult<T> : ClientResult
    {
        public T Value { get; set; }

        public static ClientResult<T> Ok(T value)
        {
            return new ClientResult<T> {Success = true, Value = value};
        }

        public static ClientResult<T> Fail(string error_message)
        {
            return new ClientResult<T> {ErrorMessage = error_message};
        }
    }
}
