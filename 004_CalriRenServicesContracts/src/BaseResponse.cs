using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    /// <summary>
    /// Success starts false and FailureInformation starts empty, so a response returned unfilled
    /// reads as a failure with no reason.
    /// </summary>
    public class BaseResponse
    {
        /// <summary>
        /// Set to true if everything worked.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool Success { get; set; } = false;

        /// <summary>
        /// Holds failure information in the event of failure.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string FailureInformation { get; set; } = string.Empty;
    }
}
