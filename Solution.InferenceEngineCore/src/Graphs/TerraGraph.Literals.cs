/*
 * Makes this graph's plain literals TerraLiteralNodes, passing on the graph's normalization
 * setting.
 */
using VDS.RDF;

namespace Solution.InferenceEngineCore.Graphs
{
    public partial class TerraGraph
    {
        public override ILiteralNode CreateLiteralNode(string literal)
        {
            return new TerraLiteralNode(literal, NormalizeLiteralValues);
        }
    }
}
