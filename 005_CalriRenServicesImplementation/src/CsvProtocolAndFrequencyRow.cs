/*
 * Holds one protocol CSV row that also carries a frequency pair, adding the pair's columns to the
 * inherited protocol columns. Every member is marked required for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace CalriRen.Services.Implementation
{
    [DataContract]
    public class CsvProtocolAndFrequencyRow : CsvProtocolRow
    {
        /// <summary>
        /// Numeric members start at -1 (the frequencies at decimal.MinusOne), so a value never
        /// filled in stays -1, which the frequency-pair range checks in Utilities would reject.
        /// Waveshape, Polarity and FPDateCreated start as null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int FID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string Waveshape { get; set; }

        [DataMember(IsRequired = true)]
        public string Polarity { get; set; }

        [DataMember(IsRequired = true)]
        public string Ctop { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public int Sequence { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public decimal Freq1 { get; set; } = decimal.MinusOne;

        [DataMember(IsRequired = true)]
        public decimal Freq2 { get; set; } = decimal.MinusOne;

        [DataMember(IsRequired = true)]
        public int Current { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int Duration { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string FPDateCreated { get; set; }
    }
}
