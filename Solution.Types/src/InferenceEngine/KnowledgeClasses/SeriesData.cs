/*
 * Holds a named series of double values; Data is null until assigned.
 */
using System.Collections.Generic;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    public class SeriesData
    {
        public string Name { get; set; }
        public List<double> Data { get; set; }
    }
}
