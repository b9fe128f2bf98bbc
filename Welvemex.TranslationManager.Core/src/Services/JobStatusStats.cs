/*
 * Holds totals for one job status: how many jobs, plus their node and word counts.
 */
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Services
{
    public class JobStatusStats
    {
        public JobStatus Status { get; set; }
        public int Count { get; set; }
        public int NodeCount { get; set; }
        public int WordCount { get; set; }
    }
}
