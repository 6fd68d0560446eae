/*
 * Base for the engine's knowledge graphs, built on the dotNetRDF Graph class. Its constructor
 * registers the sc prefix for the Terra namespace and creates shared vocabulary nodes. Derived
 * constructors run after it, so they can create further sc: nodes and set their own base URI with
 * TerraUri. It adds Turtle loading and saving, helpers that query triples from two of subject,
 * predicate and object, and helpers that retract or replace triples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solution.Types.Logger;
using VDS.RDF;
using VDS.RDF.Nodes;
using VDS.RDF.Parsing;
using VDS.RDF.Writing;

namespace Solution.InferenceEngineCore.Graphs
{
    public partial class TerraGraph : Graph
    {
        public const string TerraNameSpace = "http://sony.com/Terra/0.1/";
        public INode SolutionKnowledgeNode;
        public INode VersionNode;
        public IUriNode TimeStampNode;
        public INode FeedbackNode;
        public IUriNode SolutionNode;
        public IUriNode RdfTypeNode;
        public INode StatusNode;
        protected readonly LoggerEx Logger = LoggerEx.Instance;
        public TurtleParser TurtleParser = new TurtleParser();
        public Uri RdfTypeUri = new Uri("http://www.w3.org/1999/02/22-rdf-syntax-ns#type");

        public TerraGraph()
        {
            // Must come before the CreateUriNode calls below, which resolve the sc: prefix through
            // this namespace map.
            NamespaceMap.AddNamespace("sc", new Uri(TerraNameSpace));
            SolutionKnowledgeNode = CreateUriNode("sc:SolutionKnowledge");
            VersionNode = CreateUriNode("sc:Version");
            TimeStampNode = CreateUriNode("sc:TimeStamp");
            FeedbackNode = CreateUriNode("sc:Feedback");
            SolutionNode = CreateUriNode("sc:Solution");
            RdfTypeNode = CreateUriNode(RdfTypeUri);
            StatusNode = CreateUriNode("sc:Status");
        }

        public string Turtle
        {
            // Serializes the whole graph again on every read, so each access repeats the full
            // write.
            get { return SaveGraphAsTurtleString(this); }
        }

        public Uri TerraUri(string uriFragement)
        {
            return new Uri(TerraNameSpace + uriFragement);
        }

        public void LoadFromTurtleString(string turtleString)
        {
            // Existing triples are cleared first, so loading replaces the graph's content rather
            // than merging into it; the graph is already empty if parsing then fails.
            Clear();
            var reader = new StringReader(turtleString);
            TurtleParser.Load(this, reader);
            reader.Close();
        }

        public static string SaveGraphAsTurtleString(Graph g)
        {
            var turtleWriter = new CompressingTurtleWriter();
            var writer = new System.IO.StringWriter();
            turtleWriter.Save(g, writer);
            return writer.GetStringBuilder().ToString();
        }

        public void RetractSubject(INode subjectNode)
        {
            // The triples are copied to a list before retracting so the graph's index is not
            // changed while it is still being enumerated.
            var triples = GetTriplesWithSubject(subjectNode).ToList();
            Retract(triples);
        }

        public INode GetFirstObjectNodeBySubjectPredicate(INode subjectNode, INode predicateNode)
        {
            return GetObjectNodesBySubjectPredicate(subjectNode, predicateNode).FirstOrDefault();
        }

        public IEnumerable<INode> GetObjectNodesBySubjectPredicate(INode subjectNode, INode predicateNode)
        {
            return GetTriplesWithSubjectPredicate(subjectNode, predicateNode).Select(t => t.Object);
        }

        public INode GetFirstSubjectNodeByPredicateObject(INode predicateNode, INode objectNode)
        {
            return GetSubjectNodesByPredicateObject(predicateNode, objectNode).FirstOrDefault();
        }

        public IEnumerable<INode> GetSubjectNodesByPredicateObject(INode predicateNode, INode objectNode)
        {
            return GetTriplesWithPredicateObject(predicateNode, objectNode).Select(t => t.Subject);
        }

        public int GetVersion()
        {
            // Reads the sc:Version of the sc:SolutionKnowledge subject; an absent version gives 0.
            var versionTriple = GetTriplesWithSubjectPredicate(SolutionKnowledgeNode, VersionNode).FirstOrDefault();
            var version = 0;
            if (versionTriple != null)
            {
                version = (int)versionTriple.Object.AsValuedNode().AsInteger();
            }
            return version;
        }

        public void UpdateObjectForSubjectPredicate(INode subjectNode, INode predicateNode, INode newObjectNode)
        {
            // Removing every existing object first leaves exactly one value: if s p had objects 1
            // and 2, updating with 3 leaves only s p 3.
            RetractSubjectPredicate(subjectNode, predicateNode);
            Assert(new Triple(subjectNode, predicateNode, newObjectNode));
        }

        public void RetractSubjectPredicate(INode subjectNode, INode predicateNode)
        {
            // Materialized for the same reason as in RetractSubject, since each Retract changes
            // the triples being matched.
            var triples = GetTriplesWithSubjectPredicate(subjectNode, predicateNode).ToList();
            foreach (var triple in triples)
            {
                Retract(triple);
            }
        }

        public bool HasTopicTypeOf(INode topicSubjectNode, INode typeNode)
        {
            // True when any rdf:type object of the subject equals the given type; a subject with
            // no type gives false.
            return GetObjectNodesBySubjectPredicate(topicSubjectNode, RdfTypeNode).Any(node => typeNode.Equals(node));
        }
    }
}
