/*
 * Holds a named Script text with a Version, a Creator, a creation time and a Guard string; all
 * strings start empty and Version starts at -1.
 */
using System;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    public class RuntimeScriptInformation
    {
        [DataMember(IsRequired = true)]
        public int Version { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string Creator { get; set; } = string.Empty;

        /// <summary>
        /// Created has no initializer and starts at DateTime.MinValue.
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime Created { get; set; }

        [DataMember(IsRequired = true)]
        public string Name { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Script { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Guard { get; set; } = string.Empty;
    }
}
