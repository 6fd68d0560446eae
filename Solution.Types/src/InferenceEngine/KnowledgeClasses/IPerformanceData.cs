/*
 * Internal contract for objects exposing settable lists of performance series data and column
 * labels.
 */
#region using directives

using System;
using System.Collections.Generic;

#endregion

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    interface IPerformanceData
    {
        List<SeriesData> PerformanceData { get; set; }
        List<String> ColumnLabels { get; set; }
    }
}
