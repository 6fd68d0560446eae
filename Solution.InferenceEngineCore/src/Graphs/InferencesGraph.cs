/*
 * Holds the vocabulary for the graph of inferred facts: problems, agents, missing and requested
 * feedback, resolved problems, alert scheduling and diagnostics. Each node is created once in the
 * constructor, so callers can reuse the same instances as predicates or objects.
 */
using System;
using VDS.RDF;

namespace Solution.InferenceEngineCore.Graphs
{
    [Serializable]
    public sealed class InferencesGraph : TerraGraph
    {
        public IUriNode ProblemNode;
        public IUriNode LocalAgentNode;
        public IUriNode AgentNode;
        public IUriNode MissingFeedbackNode;
        /*
         * Feedback request
         */
        public IUriNode AskForFeedbackOnNode;
        public IUriNode ProblemsResolvedNode;
        public IUriNode RequestFeedbackNode;
        public IUriNode InferredFeedbackNode;

        // Alert rule inference nodes
        public IUriNode AlertedProblemNode;
        public IUriNode NextAlertOnNode;

        public IUriNode DiagnosticNode;

        public InferencesGraph()
        {
            // The base constructor has already run and registered the sc prefix, which is why the
            // sc: names below resolve; the base URI is the Terra namespace followed by Inferences.
            BaseUri = TerraUri("Inferences");
            RdfTypeNode = CreateUriNode(RdfTypeUri);
            ProblemNode = CreateUriNode("sc:Problem");
            LocalAgentNode = CreateUriNode("sc:LocalAgent");
            AgentNode = CreateUriNode("sc:Agent");
            MissingFeedbackNode = CreateUriNode("sc:MissingFeedback");
            /*
             * Feedback request
             */
            AskForFeedbackOnNode = CreateUriNode("sc:AskForFeedbackOn");
            ProblemsResolvedNode = CreateUriNode("sc:ProblemsResolved");
            RequestFeedbackNode = CreateUriNode("sc:RequestFeedback");
            InferredFeedbackNode = CreateUriNode("sc:InferredFeedback");

            // Alerting
            AlertedProblemNode = CreateUriNode("sc:AlertedProblem");
            NextAlertOnNode = CreateUriNode("sc:NextAlertOn");

            // Diagnostics
            DiagnosticNode = CreateUriNode("sc:Diagnostic");
        }
    }
}
