/*
 * Represents the solution knowledge graph and walks the links between problems, symptoms,
 * diagnostics and solutions. A problem points to its symptoms through sc:Symptom. A diagnostic
 * points to the symptom it produces through sc:GeneratesSymptom, and a problem points to its
 * solution through the base class's sc:Solution. The lookups follow these links forward or
 * backward with the base-class triple queries. Version lookups first reduce a diagnostic or
 * solution to its problem, then read that problem's sc:UpdatedInVersion, and fall back to 0 with a
 * logged error when a link is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solution.InferenceEngineCore.Helpers;
using VDS.RDF;
using VDS.RDF.Nodes;

namespace Solution.InferenceEngineCore.Graphs
{
    [Serializable]
    public sealed class SolutionsGraph : TerraGraph
    {
        public IUriNode SymptomNode;
        public IUriNode InferredFeedbackEnabledNode;
        public IUriNode InferredFeedbackDelayNode;
        public IUriNode InferredFeedbackDelayUnitNode;
        public IUriNode UserFeedbackEnabledNode;
        public IUriNode UserFeedbackDelayNode;
        public IUriNode UserFeedbackDelayUnitNode;
        public IUriNode ProblemNode;
        public IUriNode DiagnosticActionNode;
        public IUriNode GeneratesSymptomNode;
        public IUriNode LifeCycleNode;
        public IUriNode NextStepNode;
        public IUriNode ComponentNode;
        public IUriNode ResultNode;
        public INode ActionUriNode;
        public INode UpdatedInVersion;
        public INode VAIONode;
        public INode FixActionNode;
        public INode LastPromotedVersion;
        public INode PromotedInVersionNode;
        public INode TitleNode;
        public INode DescriptionNode;
        public INode AlertTitleNode;
        public INode AlertDescriptionNode;
        public INode AlertableNode;
        public INode FirstDetectedTimeNode;

        public SolutionsGraph()
        {
            // SymptomNode plays two roles: it is the predicate from a problem to its symptom and
            // also the rdf:type class of symptoms, as GetOrphans shows.
            BaseUri = TerraUri("SolutionKnowledge");
            SymptomNode = CreateUriNode("sc:Symptom");
            InferredFeedbackEnabledNode = CreateUriNode("sc:InferredFeedbackEnabled");
            UserFeedbackEnabledNode = CreateUriNode("sc:UserFeedbackEnabled");
            ProblemNode = CreateUriNode("sc:Problem");
            DiagnosticActionNode = CreateUriNode("sc:DiagnosticAction");
            GeneratesSymptomNode = CreateUriNode("sc:GeneratesSymptom");
            InferredFeedbackDelayNode = CreateUriNode("sc:InferredFeedbackDelay");
            InferredFeedbackDelayUnitNode = CreateUriNode("sc:InferredFeedbackDelayUnit");
            UserFeedbackDelayNode = CreateUriNode("sc:UserFeedbackDelay");
            UserFeedbackDelayUnitNode = CreateUriNode("sc:UserFeedbackDelayUnit");
            LifeCycleNode = CreateUriNode("sc:LifeCycle");
            NextStepNode = CreateUriNode("sc:NextStep");
            ComponentNode = CreateUriNode("sc:Component");
            ActionUriNode = CreateUriNode("sc:ActionUri");
            UpdatedInVersion = CreateUriNode("sc:UpdatedInVersion");
            VAIONode = CreateUriNode("sc:VAIO");
            FixActionNode = CreateUriNode("sc:FixAction");
            LastPromotedVersion = CreateUriNode("sc:LastPromotedVersion");
            PromotedInVersionNode = CreateUriNode("sc:PromotedInVersion");
            TitleNode = CreateUriNode("sc:Title");
            DescriptionNode = CreateUriNode("sc:Description");
            AlertTitleNode = CreateUriNode("sc:AlertTitle");
            AlertDescriptionNode = CreateUriNode("sc:AlertDescription");
            AlertableNode = CreateUriNode("sc:Alertable");
            FirstDetectedTimeNode = CreateUriNode("sc:FirstDetectedTime");
            ResultNode = CreateUriNode("sc:Result");
        }

        public int GetProblemSetVersion(INode problemSubjectNode)
        {
            // Only the first sc:UpdatedInVersion value is read. A problem without one counts as
            // version 0, which is the same value the lookups below return when no problem is
            // found, so a caller cannot tell the two cases apart by value.
            var problemSetVersion = GetFirstObjectNodeBySubjectPredicate(problemSubjectNode, UpdatedInVersion);
            if (problemSetVersion == null) return 0;
            return (int)(problemSetVersion.AsValuedNode().AsInteger());
        }

        public int GetProblemSetVersionFromDiagnosticNode(INode diagnosticSubjectNode)
        {
            // A null here is logged in this method even when GetProblemNodeFromDiagnosticNode has
            // already logged a missing symptom, so that case produces two errors.
            var problemNode = GetProblemNodeFromDiagnosticNode(diagnosticSubjectNode);
            if (problemNode != null)
                return GetProblemSetVersion(problemNode);
            Logger.Error("Unabled to get ProblemNode from DiagnosticNode {0}", diagnosticSubjectNode.ForceTerseNamespace());
            return 0;
        }

        private INode GetProblemNodeFromDiagnosticNode(INode diagnosticSubjectNode)
        {
            // Follows the diagnostic forward to its first generated symptom, then backward to the
            // first problem that lists that symptom; the diagnostic's other symptoms are not
            // tried.
            var symptomNode = GetFirstObjectNodeBySubjectPredicate(diagnosticSubjectNode, GeneratesSymptomNode);
            if (symptomNode != null)
            {
                var problemNode = GetFirstSubjectNodeByPredicateObject(SymptomNode, symptomNode);
                if (problemNode != null)
                    return problemNode;
            }
            else
            {
                Logger.Error("Unable to find sc:GeneratesSymptom for DiagnosticNode {0}", diagnosticSubjectNode.ForceTerseNamespace());
            }
            // Reached both when the symptom is missing and when no problem lists it; only the
            // first case is logged here.
            return null;
        }

        public int GetProblemSetVersionFromSolutionNode(INode solutionSubjectNode)
        {
            var problemNode = GetProblemNodeFromSolutionNode(solutionSubjectNode);
            if (problemNode != null)
                return GetProblemSetVersion(problemNode);
            // On failure the error is logged twice, once in GetProblemNodeFromSolutionNode and
            // once here.
            Logger.Error("Unable to get ProblemNode from SolutionNode {0}", solutionSubjectNode.ForceTerseNamespace());
            return 0;
        }

        public INode GetProblemNodeFromSolutionNode(INode solutionSubjectNode)
        {
            // Searches backward: the problem is the subject of a triple whose predicate is
            // sc:Solution and whose object is the given node, and only the first such problem is
            // returned.
            var problemNode = GetFirstSubjectNodeByPredicateObject(SolutionNode, solutionSubjectNode);
            if (problemNode != null)
                return problemNode;
            Logger.Error("Unable to find Problem with Solution {0}", solutionSubjectNode.ForceTerseNamespace());
            return null;
        }

        public INode GetSymptomFromProblem(INode problemSubjectNode)
        {
            var symptomNode = GetFirstObjectNodeBySubjectPredicate(problemSubjectNode, SymptomNode);
            if (symptomNode != null)
                return symptomNode;
            Logger.Error("Unable to find Symptom for problem {0}", problemSubjectNode);
            return null;
        }

        internal IEnumerable<INode> GetDiagnosticNodesFromProblem(INode problemSetNode)
        {
            // Evaluated lazily: each symptom of the problem is expanded into every diagnostic
            // whose sc:GeneratesSymptom points at it. There is no de-duplication, so a diagnostic
            // tied to two of the problem's symptoms appears twice.
            return GetSymptomsFromProblem(problemSetNode).SelectMany(GetDiagnosticNodesFromSymptom);
        }

        private IEnumerable<INode> GetDiagnosticNodesFromSymptom(INode symptom)
        {
            return GetSubjectNodesByPredicateObject(GeneratesSymptomNode, symptom);
        }

        private IEnumerable<INode> GetSymptomsFromProblem(INode problem)
        {
            return GetObjectNodesBySubjectPredicate(problem, SymptomNode);
        }

        public List<INode> GetOrphans()
        {
            // Example: if symptoms S1 and S2 are both typed sc:Symptom and only problem P has P
            // sc:Symptom S1, the result is [S2].
            var orphans =
                GetSubjectNodesByPredicateObject(RdfTypeNode, SymptomNode)
                    .Where(symptom => !GetSubjectNodesByPredicateObject(SymptomNode, symptom).Any()).ToList();
            return orphans;
        }
    }
}
