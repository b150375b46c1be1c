/*
 * Base request with one integer ID, which starts at -1 until set.
 */
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    public class BaseRequest
    {
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;
    }
}
