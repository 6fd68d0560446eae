using System;
using System.Collections.Generic;
using System.Reflection;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using VDS.RDF;

namespace Solution.InferenceEngineCore.Helpers
{
    public partial class RdfConverter
    {
        /// <summary>
        /// Creates the knowledge class named by one of the subject's other sc: types when it derives
        /// from TOutput; otherwise keeps the given object.
        /// </summary>
        private static TOutput GetNewSubTypeObject<TOutput>(IEnumerable<Triple> subjectTriples, Assembly subTargetAssembly, TOutput newOutput)
            where TOutput : AbstractKnowledge, new()
        {
            foreach (Triple triple in subjectTriples)
            {
                string typeName = triple.Object.ToString().Replace(NameSpace, "");
                Type subType = subTargetAssembly.GetType(_rootKnowledgeNameSpace + typeName + "Knowledge");
                if (subType != null && subType.IsSubclassOf(typeof (TOutput)) && subType.GetConstructor(Type.EmptyTypes) != null)
                {
                    return (TOutput) Activator.CreateInstance(subType);
                }
            }
            return newOutput;
        }
    }
}
