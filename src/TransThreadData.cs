/*
 * Carries transfer inputs and outputs to a worker thread. Transfered starts as an empty list,
 * while Files stays null until set.
 */
using ContentManager.Configuration;
using System.Collections.Generic;
using System.Globalization;

namespace DataProxy
{
    internal class TransThreadData
    {
        public TransThreadData()
        {
            Transfered = new List<GlobalTypes.eType>();
        }
        public IList<GlobalTypes.eType> Transfered { get; set; }
        public IList<string> Files { get; set; }
        public bool IsMediaPrompt { get; set; }
        public bool IsDataPrompt { get; set; }
        public CultureInfo CultInfo { get; set; }
    }
}
