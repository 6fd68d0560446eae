/*
 * Writes any dotNetRDF Graph to a Turtle string, as TerraGraph.SaveGraphAsTurtleString does, but
 * sets compression level 0 instead of keeping the writer's default level.
 */
using System.IO;
using VDS.RDF;
using VDS.RDF.Writing;

namespace Solution.InferenceEngineCore.Helpers
{
    public class GraphHelper
    {
        /// <summary>
        /// CompressionLevel 0 turns off the writer's compression.
        /// </summary>
        public static string GraphAsTurtleString(Graph g)
        {
            var compressingTurtleWriter = new CompressingTurtleWriter();
            compressingTurtleWriter.CompressionLevel = 0;
            var writer = new System.IO.StringWriter();
            compressingTurtleWriter.Save(g, writer);
            // The returned text is whatever the writer put into the StringWriter's buffer during
            // Save.
            return writer.GetStringBuilder().ToString();
        }
    }
}
