/*
 * Pairs an id with the DateTime at which it is to run.
 */
using System;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    public class ScheduleKnowledge
    {
        public DateTime RunOn { get; set; }
        public string Id { get; set; }
    }
}
