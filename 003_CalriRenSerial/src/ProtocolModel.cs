/*
 * Holds a protocol, its frequency pairs and its usage runs in memory, and maps client protocol
 * records into this shape for SendProtocols.
 */
using CalriRen.Services.Contracts;
using System.Collections.Generic;
using System.Linq;

namespace CalriRen.Serial
{
    public class FrequencyPairModel
    {
        public int Number { get; set; }
        public int Sequence { get; set; }
        public string Waveshape { get; set; } = string.Empty;
        public decimal Freq1 { get; set; }
        public decimal Freq2 { get; set; }
        public int Current { get; set; }
        public int Duration { get; set; }
        public string Polarity { get; set; } = string.Empty;
    }

    public class ProtocolModel
    {
        public int Number { get; set; } = 0;
        public string Line1 { get; set; } = string.Empty;
        public string Line2 { get; set; } = string.Empty;
        public List<FrequencyPairModel> FrequencyPairs { get; set; } = new List<FrequencyPairModel>();
        public List<UsageModel> Usage { get; set; } = new List<UsageModel>();
    }

    public static class ProtocolModelMapper
    {
        /// <summary>
        /// Protocols and their pairs come out sorted by Sequence. SendProtocols numbers protocols
        /// by list position, so this order decides their numbers on the device. Pair Number stays
        /// 0, and Waveshape and Polarity keep their ToString text, of which only the first
        /// character is sent.
        /// </summary>
        public static List<ProtocolModel> MapProtocols(List<ClientProtocolInformation> protocols)
        {
            List<ProtocolModel> output = new List<ProtocolModel>();

            foreach (var protocol in protocols.OrderBy(s => s.Sequence))
            {
                ProtocolModel model = new ProtocolModel()
                {
                    Number = protocol.Sequence,
                    Line1 = protocol.ProtocolName,
                    Line2 = protocol.Instr2
                };

                foreach (var pair in protocol.Frequencies.OrderBy(s => s.Sequence))
                {
                    model.FrequencyPairs.Add(new FrequencyPairModel()
                    {
                        Sequence = pair.Sequence,
                        Waveshape = pair.Waveshape.ToString(),
                        Freq1 = pair.Frequency1,
                        Freq2 = pair.Frequency2,
                        Current = pair.Current,
                        Duration = pair.Duration,
                        Polarity = pair.Polarity.ToString()
                    });
                }

                output.Add(model);
            }

            return output;
        }
    }
}
