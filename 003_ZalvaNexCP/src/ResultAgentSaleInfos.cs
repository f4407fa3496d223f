/*
 * Pairs a list of agent sale records with an item count.
 */
using System.Collections.Generic;

namespace ZalvaNex.CP
{
    public class ResultAgentSaleInfos : ResultBase
    {
        public List<AgentSaleInfo> Data { get; set; }

        public int ItemCount { get; set; }
    }
}
