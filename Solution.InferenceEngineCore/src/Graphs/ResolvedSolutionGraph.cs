/*
 * Graph for resolved solution context that exposes nodes for solution reports and diagnostics,
 * with the Terra namespace plus ResolvedSolutionContext as its base URI.
 */
using System;
using VDS.RDF;

namespace Solution.InferenceEngineCore.Graphs
{
    [Serializable]
    public sealed class ResolvedSolutionGraph : TerraGraph
    {
        public IUriNode SolutionReportNode;
        public IUriNode DiagnosticsNode;

        public ResolvedSolutionGraph()
        {
            BaseUri = TerraUri("ResolvedSolutionContext");
            SolutionReportNode = CreateUriNode("sc:SolutionReport");
            DiagnosticsNode = CreateUriNode("sc:Diagnostic");
        }
    }
}
