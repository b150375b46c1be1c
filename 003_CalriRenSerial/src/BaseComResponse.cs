/*
 * Success flag and failure text returned by device commands.
 */
namespace CalriRen.Serial
{
    public class BaseComResponse
    {
        public bool Success { get; set; }
        public string FailureInformation { get; set; } = string.Empty;
    }
}
