/*
 * Extension methods that shorten a node's text for display and logging by removing or abbreviating
 * the Terra namespace.
 */
using Solution.InferenceEngineCore.Graphs;
using VDS.RDF;

namespace Solution.InferenceEngineCore.Helpers
{
    public static class NodeExtension
    {
        public static string GetValueWithoutNamespace(this INode node)
        {
            var result = node.ToString();
            if (result.StartsWith(TerraGraph.TerraNameSpace))
            {
                // Replace removes every occurrence, not only the leading one; a node for the
                // namespace plus Problem1 yields Problem1.
                result = result.Replace(TerraGraph.TerraNameSpace, "");
            }
            else if (result.StartsWith("sc:"))
            {
                result = result.Replace("sc:", "");
            }
            return result;
        }

        public static string ForceTerseNamespace(this INode node)
        {
            var result = node.ToString();
            if (result.StartsWith(TerraGraph.TerraNameSpace))
            {
                // Text outside the Terra namespace is returned unchanged.
                result = result.Replace(TerraGraph.TerraNameSpace, "sc:");
            }
            return result;
        }
    }
}
