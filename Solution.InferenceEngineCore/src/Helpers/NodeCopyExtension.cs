using VDS.RDF;

namespace Solution.InferenceEngineCore
{
    /// <summary>
    /// Nodes belong to no graph (dotNetRDF 3); a copy for another graph is the same node, except
    /// that literals are made again by the target graph so they take its form.
    /// </summary>
    public static class NodeCopyExtension
    {
        private const string XmlSchemaString = "http://www.w3.org/2001/XMLSchema#string";

        public static INode CopyNode(this INode node, IGraph target)
        {
            var literal = node as ILiteralNode;
            if (literal == null)
                return node;
            if (!string.IsNullOrEmpty(literal.Language))
                return target.CreateLiteralNode(literal.Value, literal.Language);
            if (literal.DataType == null || literal.DataType.AbsoluteUri == XmlSchemaString)
                return target.CreateLiteralNode(literal.Value);
            return target.CreateLiteralNode(literal.Value, literal.DataType);
        }

        public static Triple CopyTriple(this Triple triple, IGraph target)
        {
            return new Triple(triple.Subject.CopyNode(target), triple.Predicate.CopyNode(target), triple.Object.CopyNode(target));
        }
    }
}
