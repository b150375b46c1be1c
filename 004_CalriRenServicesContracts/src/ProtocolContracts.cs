/*
 * Declares the messages for frequency pairs, the protocol list, and a client's own frequency pairs
 * and protocols. A single item is read or deleted through a request derived from BaseRequest,
 * while lists are read by protocol ID. Saves come in a single-item form and a list form, each
 * answered by an empty response derived from BaseResponse. Client protocols can be read one at a
 * time, per client or without a filter, and can be saved as a list or cleared by client ID.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    #region Frequency Pairs

    /// <summary>
    /// Adds no members, so the pair to read can only be named by what BaseRequest carries.
    /// </summary>
    public class GetFrequencyPairRequest : BaseRequest
    {
    }

    public class GetFrequencyPairResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public FrequencyPairInformation FrequencyPair { get; set; } = new FrequencyPairInformation();
    }

    public class GetFrequencyPairByProtocolIDRequest
    {
        /// <summary>
        /// -1 until set; this singular form answers with one pair for the protocol, and
        /// GetFrequencyPairsByProtocolIDRequest answers with a list.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ProtocolID { get; set; } = -1;
    }

    public class GetFrequencyPairByProtocolIDResponse : BaseResponse
    {
        /// <summary>
        /// Starts as an empty FrequencyPairInformation, so an unfilled response holds an object
        /// rather than null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public FrequencyPairInformation FrequencyPair { get; set; } = new FrequencyPairInformation();
    }

    public class GetFrequencyPairsRequest
    {
    }

    public class GetFrequencyPairsResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<FrequencyPairInformation> FrequencyPairs { get; set; } = new List<FrequencyPairInformation>();
    }

    public class GetFrequencyPairsByProtocolIDRequest
    {
        /// <summary>
        /// -1 until set; a real protocol ID must replace it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ProtocolID { get; set; } = -1;
    }

    public class GetFrequencyPairsByProtocolIDResponse : BaseResponse
    {
        /// <summary>
        /// An empty list, not null, when nothing was filled in.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<FrequencyPairInformation> FrequencyPairs { get; set; } = new List<FrequencyPairInformation>();
    }

    public class SaveFrequencyPairRequest
    {
        [DataMember(IsRequired = true)]
        public FrequencyPairInformation FrequencyPair { get; set; } = new FrequencyPairInformation();
    }

    public class SaveFrequencyPairResponse : BaseResponse
    {
    }

    public class SaveFrequencyPairsRequest
    {
        /// <summary>
        /// The list form saves several pairs in one request, while SaveFrequencyPairRequest carries
        /// one.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<FrequencyPairInformation> FrequencyPairs { get; set; } = new List<FrequencyPairInformation>();
    }

    public class SaveFrequencyPairsResponse : BaseResponse
    {
    }

    public class DeleteFrequencyPairRequest : BaseRequest
    {
    }

    public class DeleteFrequencyPairResponse : BaseResponse
    {
    }

    /// <summary>
    /// ID is the protocol's ID.
    /// </summary>
    public class DeleteFrequencyPairsByProtocolIDRequest : BaseRequest
    {
    }

    public class DeleteFrequencyPairsByProtocolIDResponse : BaseResponse
    {
    }

    #endregion

    #region Protocols

    public class GetProtocolsListRequest
    {
    }

    public class GetProtocolsListResponse : BaseResponse
    {
        /// <summary>
        /// Starts as an empty list, so a response with no protocols still holds a list.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ProtocolInformation> Protocols { get; set; } = new List<ProtocolInformation>();
    }

    #endregion

    #region Client Frequency Pairs

    public class GetClientFrequencyPairRequest : BaseRequest
    {
    }

    public class GetClientFrequencyPairResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public ClientFrequencyPairInformation FrequencyPair { get; set; } = new ClientFrequencyPairInformation();
    }

    public class GetClientFrequencyPairsByProtocolIDRequest
    {
        /// <summary>
        /// Client pairs are looked up by protocol ID, like the standard pairs; -1 until set.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ProtocolID { get; set; } = -1;
    }

    public class GetClientFrequencyPairsByProtocolIDResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ClientFrequencyPairInformation> FrequencyPairs { get; set; } = new List<ClientFrequencyPairInformation>();
    }

    public class SaveClientFrequencyPairRequest
    {
        [DataMember(IsRequired = true)]
        public ClientFrequencyPairInformation FrequencyPair { get; set; } = new ClientFrequencyPairInformation();
    }

    public class SaveClientFrequencyPairResponse : BaseResponse
    {
    }

    public class SaveClientFrequencyPairsRequest
    {
        /// <summary>
        /// Several client pairs go in one request; SaveClientFrequencyPairRequest carries a single
        /// one.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ClientFrequencyPairInformation> FrequencyPairs { get; set; } = new List<ClientFrequencyPairInformation>();
    }

    public class SaveClientFrequencyPairsResponse : BaseResponse
    {
    }

    public class DeleteClientFrequencyPairRequest : BaseRequest
    {
    }

    public class DeleteClientFrequencyPairResponse : BaseResponse
    {
    }

    #endregion

    #region Client Protocols

    public class GetClientProtocolRequest : BaseRequest
    {
    }

    public class GetClientProtocolResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public ClientProtocolInformation Protocol { get; set; } = new ClientProtocolInformation();
    }

    /// <summary>
    /// ID is the client's ID; the response holds that client's protocols.
    /// </summary>
    public class GetClientProtocolsByIDRequest : BaseRequest
    {
    }

    public class GetClientProtocolsByIDResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ClientProtocolInformation> Protocols { get; set; } = new List<ClientProtocolInformation>();
    }

    /// <summary>
    /// Has no client field; GetClientProtocolsByIDRequest is the per-client form.
    /// </summary>
    public class GetClientProtocolsRequest
    {
    }

    public class GetClientProtocolsResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ClientProtocolInformation> Protocols { get; set; } = new List<ClientProtocolInformation>();
    }

    public class SaveClientProtocolRequest
    {
        [DataMember(IsRequired = true)]
        public ClientProtocolInformation Protocol { get; set; } = new ClientProtocolInformation();
    }

    public class SaveClientProtocolResponse : BaseResponse
    {
    }

    public class SaveClientProtocolsRequest
    {
        /// <summary>
        /// ClientID sits beside the list rather than in each item, and names the client the list is
        /// saved for; -1 until set.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public List<ClientProtocolInformation> Protocols { get; set; } = new List<ClientProtocolInformation>();
    }

    public class SaveClientProtocolsResponse : BaseResponse
    {
    }

    public class DeleteClientProtocolRequest : BaseRequest
    {
    }

    public class DeleteClientProtocolResponse : BaseResponse
    {
    }

    public class ClearClientProtocolsRequest
    {
        /// <summary>
        /// The client is named by this field rather than through BaseRequest, unlike the
        /// single-item delete requests.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = -1;
    }

    public class ClearClientProtocolsResponse : BaseResponse
    {
    }

    #endregion
}
