using VDS.RDF;

namespace Solution.InferenceEngineCore.Graphs
{
    /// <summary>
    /// A plain literal whose text form is its value alone, as the engine compares it (dotNetRDF 3
    /// appends the implicit xsd:string datatype).
    /// </summary>
    public class TerraLiteralNode : LiteralNode
    {
        public TerraLiteralNode(string literal, bool normalize) : base(literal, normalize)
        {
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
