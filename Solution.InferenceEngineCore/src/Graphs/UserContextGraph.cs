/*
 * Represents the user context graph, naming nodes for alerts, feedback, solution reports,
 * symptoms, locale and diagnostics under the UserContext base URI. Its two methods find when a
 * symptom was first seen. GetFirstDetectedTime prefers the symptom's sc:FirstDetectedTime and
 * falls back to GetTimeStampFromSymptom, which reads sc:TimeStamp. Both convert the stored
 * literal's string form through TerraDateTime.ToLocalTime.
 */
using System;
using Solution.InferenceEngineCore.Helpers;
using Solution.Types.Time;
using VDS.RDF;
using VDS.RDF.Nodes;

namespace Solution.InferenceEngineCore.Graphs
{
    [Serializable]
    public sealed class UserContextGraph : TerraGraph
    {
        public IUriNode AlertedNode;
        public IUriNode ProblemIdPredicateNode;
        public IUriNode ResultNode;
        public IUriNode UserFeedbackNode;
        public IUriNode InferredFeedbackNode;
        public IUriNode ComponentNode;
        public IUriNode SolutionReportNode;
        public IUriNode SymptomNode;
        public IUriNode TitleNode;
        public IUriNode ProblemNode;
        public IUriNode AskForFeedbackOnNode;
        public IUriNode FeedbackProvidedOnNode;
        public IUriNode ResultTextNode;
        public IUriNode DismissKnowledgeNode;
        public IUriNode ClearDismissalKnowledgeNode;
        public IUriNode CountryNode;
        public IUriNode LanguageNode;
        public INode ExceptionMessage0;
        public INode FirstDetectedTimeNode;
        public IUriNode AlertedProblemNode;
        public IUriNode NextAlertOnNode;
        public IUriNode DignosticNode;

        public UserContextGraph()
        {
            // The base constructor has registered the sc prefix before these nodes are created;
            // several names, such as sc:Problem and sc:Diagnostic, are the same URIs the other
            // graphs use.
            BaseUri = TerraUri("UserContext");
            AlertedNode = CreateUriNode("sc:Alerted");
            ProblemIdPredicateNode = CreateUriNode("sc:ProblemId");
            ResultNode = CreateUriNode("sc:Result");
            UserFeedbackNode = CreateUriNode("sc:UserFeedback");
            InferredFeedbackNode = CreateUriNode("sc:InferredFeedback");
            ComponentNode = CreateUriNode("sc:Component");
            SolutionReportNode = CreateUriNode("sc:SolutionReport");
            SymptomNode = CreateUriNode("sc:Symptom");
            TitleNode = CreateUriNode("sc:Title");
            ProblemNode = CreateUriNode("sc:Problem");
            AskForFeedbackOnNode = CreateUriNode("sc:AskForFeedbackOn");
            FeedbackProvidedOnNode = CreateUriNode("sc:FeedbackProvidedOn");
            ResultTextNode = CreateUriNode("sc:ResultText");
            DismissKnowledgeNode = CreateUriNode("sc:DismissKnowledge");
            ClearDismissalKnowledgeNode = CreateUriNode("sc:ClearDismissalKnowledge");
            ExceptionMessage0 = CreateUriNode("sc:ExceptionMessage0");
            FirstDetectedTimeNode = CreateUriNode("sc:FirstDetectedTime");
            CountryNode = CreateUriNode("sc:Country");
            LanguageNode = CreateUriNode("sc:Language");
            AlertedProblemNode = CreateUriNode("sc:AlertedProblem");
            NextAlertOnNode = CreateUriNode("sc:NextAlertOn");
            DignosticNode = CreateUriNode("sc:Diagnostic");
        }

        public DateTime GetFirstDetectedTime(INode symptomSubject)
        {
            // Only the first sc:FirstDetectedTime value is read; when there is none, the answer
            // comes from the symptom's sc:TimeStamp instead, with no error logged at this step.
            var firstDetectedTime = GetFirstObjectNodeBySubjectPredicate(symptomSubject, FirstDetectedTimeNode);
            if (firstDetectedTime != null)
            {
                // The object is read through its string form, so the literal's text, not its
                // datatype, decides what TerraDateTime.ToLocalTime receives.
                var timeString = firstDetectedTime.AsValuedNode().AsString();
                return TerraDateTime.ToLocalTime(timeString);
            }
            return GetTimeStampFromSymptom(symptomSubject);
        }

        public DateTime GetTimeStampFromSymptom(INode symptomSubject)
        {
            // This holds the object node of the first sc:TimeStamp triple, not the triple itself.
            var timeStampTriple = GetFirstObjectNodeBySubjectPredicate(symptomSubject, TimeStampNode);
            if (timeStampTriple != null)
            {
                var timeString = timeStampTriple.AsValuedNode().AsString();
                return TerraDateTime.ToLocalTime(timeString);
            }
            Logger.Error("Missing TimeStamp for symptom {0}", symptomSubject.ForceTerseNamespace());
            // With neither time recorded, the method logs an error and returns DateTime.MinValue
            // rather than throwing, so that value marks a missing time; GetFirstDetectedTime
            // passes it through unchanged.
            return DateTime.MinValue;
        }
    }
}
