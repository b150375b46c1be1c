/*
 * Records a database's ID, integer Version and creation time; both ints start at -1.
 */
using System;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    [DataContract]
    public class DatabaseDetailsInformation
    {
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int Version { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public DateTime Created { get; set; }
    }
}
