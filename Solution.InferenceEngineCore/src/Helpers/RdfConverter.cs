/*
 * Maps knowledge objects to and from RDF triples by reflecting over their public properties.
 * ConvertTo takes the object's Id as the subject URI and first retracts every triple already on
 * that subject. It then asserts rdf:type triples and one triple per supported property value.
 * ConvertFrom does the reverse: it finds subjects typed with the stripped class name and builds
 * one object per subject, possibly of a subtype. It then fills each property from the triples
 * whose predicate is derived from the property name by the same rules the writer uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using VDS.RDF;

namespace Solution.InferenceEngineCore.Helpers
{
    /// <summary>
    /// Collection of static methods associated with converting from knowledge base 
    /// structure to object types and vice-versa.
    /// </summary>
    public partial class RdfConverter
    {
        /// <summary>
        /// Base C# namespace of inference and knowledge objects.
        /// </summary>
        private static readonly string _rootKnowledgeNameSpace = typeof (SolutionStepKnowledge).FullName.Replace("SolutionStepKnowledge", "");

        /// <summary>
        /// Target of OWL inference and knowledge nodes
        /// </summary>
        public const string NameSpace = "http://sony.com/Terra/0.1/";

        /// <summary>
        ///     Convert from an RDF Graph into a list of specified .NET knowledge objects.
        ///     Target C# object structures are defined by Graph
        /// </summary>
        /// <typeparam name="TOutput"></typeparam>
        /// <param name="input"></param>
        /// <returns>List of knowledge objects for the specified C# object type</returns>
        public static List<TOutput> ConvertFrom<TOutput>(Graph input, string languageStr) where TOutput : AbstractKnowledge, new()
        {
            // Output order follows the order in which the graph returns the matching rdf:type
            // triples.
            return GetKnowledgeList<TOutput>(input, languageStr);
        }

        /// <summary>
        ///     Using reflection convert an object structure (C# class/struct) into an RDF
        ///     expression
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="abstractType">The C# Type that the first level obj derives from</param>
        /// <param name="output"></param>
        public static void ConvertTo(object obj, Type abstractType, Graph output)
        {
            LoggerEx log = LoggerEx.Instance;
            // The runtime type, not the declared one, drives both the written type name and the
            // property list, so a subclass's extra properties are written too; a null obj throws
            // here.
            Type parentType = obj.GetType();

            // Objects not derived from AbstractKnowledge write nothing and raise no error.
            if (parentType.IsSubclassOf(typeof (AbstractKnowledge)))
            {
                var item = obj as AbstractKnowledge;

                if (item != null)
                {
                    string aSubject = item.Id;
                    // The "sc:" names used below are QNames, which the graph resolves through its
                    // namespace map, so the graph must have the sc prefix registered.
                    IUriNode itemSubjectNode = output.CreateUriNode(aSubject);

                    // Clearing the subject first makes each call a replacement, not a merge;
                    // without it, old values and removed list items would stay in the graph.
                    RemoveTopic(itemSubjectNode, output);

                    //write item type
                    string itemType = "sc:" + parentType.Name.Replace("Knowledge", "");
                    var rdfType = output.CreateUriNode(new Uri("http://www.w3.org/1999/02/22-rdf-syntax-ns#type"));
                    Triple parentType2Triple = new Triple(itemSubjectNode, rdfType, output.CreateUriNode(itemType));
                    output.Assert(parentType2Triple);

                    // The second rdf:type lets a reader that asks for the abstract type find this
                    // subject; GetSubjectTriples then sees the concrete type as an extra one.
                    if (abstractType != null)
                    {
                        //write item type
                        string iType = "sc:" + abstractType.Name.Replace("Knowledge", "");
                        Triple abstractT = new Triple(itemSubjectNode, rdfType, output.CreateUriNode(iType));
                        output.Assert(abstractT);
                    }

                    PropertyInfo[] properties = parentType.GetProperties();

                    foreach (PropertyInfo propertyInfo in properties)
                    {
                        string uri = "sc:" + propertyInfo.Name;
                        IUriNode newPredicate = output.CreateUriNode(uri);
                        INode newValue = null;

                        // Properties with a null value fall through with newValue still null, so
                        // they produce no triple at all.
                        object propV = propertyInfo.GetValue(obj, null);
                        if (propV != null)
                        {
                            // The list branch applies to any List<T>, but only string elements are
                            // written, each as a URI node under one shared predicate.
                            if (propertyInfo.PropertyType.IsGenericType && propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof (List<>))
                            {
                                var li = (System.Collections.IEnumerable) propertyInfo.GetValue(obj, null);
                                if (li != null)
                                {
                                    //it's a list, gotta output each item in the list
                                    string uri2 = "sc:" + propertyInfo.Name.Replace("Ids", "");
                                    IUriNode newPredicate2 = output.CreateUriNode(uri2);

                                    foreach (object o in li)
                                    {
                                        if (o is string)
                                        {
                                            newValue = output.CreateUriNode(o as string);
                                            Triple aTriple = new Triple(itemSubjectNode, newPredicate2, newValue);
                                            output.Assert(aTriple);
                                            // Resetting newValue keeps the single-triple step at
                                            // the end of the loop from asserting the last list
                                            // item a second time.
                                            newValue = null;
                                        }
                                        else
                                        {
                                            log.Debug("non string list item found in list");
                                        }
                                    }
                                }
                            }

                            else if (propertyInfo.Name != "Id" && propertyInfo.Name.EndsWith("Id") && propertyInfo.PropertyType == typeof (string))
                            {
                                // Scalar references such as ParentId are written as URI nodes
                                // under the same "Id"-stripped predicate that is read back.
                                newPredicate = output.CreateUriNode("sc:" + propertyInfo.Name.Replace("Id", ""));
                                newValue = output.CreateUriNode(propV.ToString());
                            }
                            else if (!propertyInfo.Name.Contains("Id"))
                            {
                                // Properties whose names contain "Id" anywhere and fit no branch
                                // above, including Id itself, produce no triple; the Id is carried
                                // by the subject node.
                                if (propertyInfo.PropertyType == typeof (string))
                                {
                                    // Only the fields named in IsLocalizedField get the "en"
                                    // language tag; a reader passing another language skips them.
                                    if (IsLocalizedField(propertyInfo.Name))
                                    {
                                        newValue = output.CreateLiteralNode(propV.ToString(), "en");
                                    }
                                    else
                                    {
                                        newValue = output.CreateLiteralNode(propV.ToString());
                                    }
                                }
                                else if (propertyInfo.PropertyType == typeof (int))
                                {
                                    // Typed as xsd:integer so that SetObjectPropertyValue sends it
                                    // to ParseDecimal, which accepts #integer as well as #decimal.
                                    newValue = output.CreateLiteralNode(propV.ToString(), UriFactory.Create("http://www.w3.org/2001/XMLSchema#integer"));
                                }
                                else if (propertyInfo.PropertyType == typeof (double))
                                {
                                    // Invariant culture keeps the decimal point a dot, and
                                    // lowercasing turns an exponent such as 1E+20 into 1e+20.
                                    newValue = output.CreateLiteralNode(((double) propV).ToString(CultureInfo.InvariantCulture).ToLower(), UriFactory.Create("http://www.w3.org/2001/XMLSchema#decimal"));
                                }
                                else if (propertyInfo.PropertyType == typeof (bool) || propertyInfo.PropertyType == typeof (bool?))
                                {
                                    // Unboxing to bool also covers a non-null bool?, since a boxed
                                    // nullable holds a plain bool.
                                    newValue = ((bool) propV).ToLiteral(output);
                                }
                                else if (propertyInfo.PropertyType.IsEnum)
                                {
                                    // Enums are stored by name, which ParseEnum turns back into a
                                    // value with Enum.Parse.
                                    newValue = output.CreateLiteralNode(propV.ToString());
                                }
                                else if (propertyInfo.PropertyType == typeof (DateTime) || propertyInfo.PropertyType == typeof (DateTime?))
                                {
                                    // The "o" round-trip format keeps full precision and the kind;
                                    // the literal stays untyped, so the reader handles it on the
                                    // string path.
                                    newValue = output.CreateLiteralNode(((DateTime) propV).ToString("o"));
                                }

                                // if there are more types supported, then add them here.
                                else
                                {
                                    log.Debug("RdfConverter.ConvertTo() Unsupported data type {0}", propertyInfo.PropertyType.Name);
                                }
                            }
                        }

                        // Scalar branches leave a value here; list items were already asserted
                        // inside their loop.
                        if (newValue != null)
                        {
                            Triple aTriple = new Triple(itemSubjectNode, newPredicate, newValue);
                            output.Assert(aTriple);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Names of string properties whose literals carry a language tag when written.
        /// </summary>
        private static bool IsLocalizedField(string p)
        {
            switch (p)
            {
                case "Title":
                case "Description":
                case "ProgressText":
                case "ResultText":
                case "AlertTitle":
                case "AlertDescription":
                case "FeedbackPromptText":
                    return true;
            }

            return false;
        }

        public static void RemoveTopic(INode topicSubject, Graph output)
        {
            // Materialized with ToList before retracting, since the retract changes the triples
            // the query would still be enumerating.
            var existingTriples = output.GetTriplesWithSubject(topicSubject).ToList();
            output.Retract(existingTriples);
        }


        /// <summary>
        /// Builds one TOutput, or a subtype of it, per subject typed as the stripped class name,
        /// then fills its properties from that subject's triples.
        /// </summary>
        protected static List<TOutput> GetKnowledgeList<TOutput>(Graph g, string languageStr) where TOutput : AbstractKnowledge, new()
        {
            var items = new List<TOutput>();

            string typeString = typeof (TOutput).Name;
            // Only the first "Knowledge" and what follows it are cut off, e.g. StepKnowledge gives
            // sc:Step; a name that starts with "Knowledge" keeps its full name because the index
            // is 0.
            int ind = typeString.IndexOf("Knowledge", StringComparison.Ordinal);
            if (ind > 0)
            {
                typeString = typeString.Substring(0, ind);
            }

            string ns2 = "sc:" + typeString;
            var rdfNSType = g.CreateUriNode(ns2);

            var rdfType = g.CreateUriNode(new Uri("http://www.w3.org/1999/02/22-rdf-syntax-ns#type"));

            Assembly subTargetAssembly = typeof (TOutput).Assembly;

            // Copied to an array so the query result is fixed before objects are built from it.
            Triple[] triples = g.GetTriplesWithPredicateObject(rdfType, rdfNSType).ToArray();

            foreach (Triple idT in triples)
            {
                INode inferedSubject = idT.Subject;

                var newOutput = new TOutput();

                // Any rdf:type on the subject other than the requested one marks it as a more
                // specific type.
                var subjectTriples = GetSubjectTriples<TOutput>(g, inferedSubject, rdfType);

                //if has stuff in it, then it's a subtype
                if (subjectTriples.Any())
                {
                    // The returned object replaces the plain TOutput, so the property list read
                    // below is that of the returned object's type.
                    newOutput = GetNewSubTypeObject(subjectTriples, subTargetAssembly, newOutput);
                }

                // Properties with no matching triple keep whatever the constructor gave them.
                PropertyInfo[] properties = newOutput.GetType().GetProperties();
                bool validObj = false;

                if (properties.Any())
                {
                    IEnumerable<Triple> allSubjectTriples = g.GetTriplesWithSubject(inferedSubject);

                    foreach (PropertyInfo propertyInfo in properties)
                    {
                        string piName = propertyInfo.Name;
                        MethodInfo addMethod = null;
                        object propList = null;

                        // Special case: id's are at the top level
                        if (piName == "Id")
                        {
                            // Id comes from the subject URI, with NameSpace swapped for "sc:", not
                            // from a predicate triple.
                            propertyInfo.SetValue(newOutput, idT.Subject.ToString().Replace(NameSpace, "sc:"), null);

                            validObj = true;
                            continue;
                        }


                        IEnumerable<Triple> lit;
                        if (propertyInfo.PropertyType.IsGenericType && propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof (List<>))
                        {
                            // Uses the same Ids-stripped predicate ConvertTo writes, e.g. ChildIds
                            // reads sc:Child.
                            var newPredicate2 = g.CreateUriNode("sc:" + propertyInfo.Name.Replace("Ids", ""));
                            lit = allSubjectTriples.WithPredicate(newPredicate2);

                            addMethod = propertyInfo.PropertyType.GetMethod("Add");
                            // A new list is made for every object and property, so a list with no
                            // triples ends up empty rather than null.
                            propList = Activator.CreateInstance(propertyInfo.PropertyType);
                            validObj = true;
                        }
                            //allow for more than the id property to be specified
                        else
                        {
                            // Every "Id" is removed, so ParentId reads sc:Parent and Title reads
                            // sc:Title.
                            var newPredicate = g.CreateUriNode("sc:" + propertyInfo.Name.Replace("Id", ""));
                            lit = allSubjectTriples.WithPredicate(newPredicate);
                            validObj = true;
                        }

                        // For a scalar property with several matching triples, each assignment
                        // overwrites the one before, so the last triple handled wins.
                        foreach (Triple triple in lit)
                        {
                            //set the property value
                            SetObjectPropertyValue<TOutput>(languageStr, triple, propertyInfo, newOutput, ref validObj, addMethod, propList);
                        }

                        // The filled list is assigned once, after all its items have been added
                        // through the reflected Add method.
                        if (propList != null)
                        {
                            propertyInfo.SetValue(newOutput, propList, null);
                        }
                    }
                }

                //add to list of results
                if (validObj)
                {
                    // validObj is set on every property visited, so any subject whose type has
                    // public properties is added even if no value matched.
                    items.Add(newOutput);
                }
            }

            return items;
        }

        /// <summary>
        /// Routes one triple's object into the property: non-list literals are parsed by datatype,
        /// and anything else is stored as a prefixed string. valueSet is raised on the paths that
        /// handle the value.
        /// </summary>
        private static INode SetObjectPropertyValue<TOutput>(string languageStr, Triple predicateTriple, PropertyInfo propertyInfo, TOutput obj,
                                                           ref bool valueSet, MethodInfo add, object propList)
            where TOutput : AbstractKnowledge, new()
        {
            LoggerEx log = LoggerEx.Instance;
            INode objectNode = predicateTriple.Object;

            // A URI node, or any node for a List property, skips literal parsing and goes to the
            // string branch below.
            if (objectNode.NodeType == NodeType.Literal && (!propertyInfo.PropertyType.IsGenericType || (propertyInfo.PropertyType.GetGenericTypeDefinition() != typeof (List<>))))
            {
                //handle enumerated types
                if (propertyInfo.PropertyType.IsEnum)
                {
                    ParseEnum(propertyInfo, obj, objectNode, predicateTriple);
                    valueSet = true;
                }
                else
                {
                    //this will set the property as is from either a Uri, a literal or null
                    var nn = objectNode as LiteralNode;
                    // Untyped, string and language-string literals are handled as text; other
                    // datatypes go to the numeric and boolean parsers.
                    if (nn.DataType == null || nn.DataType.Fragment == "#string" || nn.DataType.Fragment == "#langString")
                    {
                        if (propertyInfo.PropertyType == typeof (DateTime) || propertyInfo.PropertyType == typeof (DateTime?))
                        {
                            DateTime time;
                            // A failed parse leaves time at DateTime's default value, and that
                            // value is still assigned.
                            DateTime.TryParse(nn.Value, out time);
                            propertyInfo.SetValue(obj, time, null);
                        }
                        else
                        {
                            // Untagged literals and those matching the requested language are
                            // taken; literals in other languages are skipped, but valueSet is
                            // still raised.
                            if (nn.Language == "" || nn.Language == languageStr)
                            {
                                propertyInfo.SetValue(obj, ((LiteralNode) objectNode).Value, null);
                            }
                        }
                        valueSet = true;
                    }
                    else
                    {
                        // Both numeric datatypes share ParseDecimal, which picks the conversion
                        // from the property's C# type.
                        if (((LiteralNode) objectNode).DataType.Fragment == "#decimal" || ((LiteralNode) objectNode).DataType.Fragment == "#integer")
                        {
                            ParseDecimal(propertyInfo, obj, objectNode, predicateTriple);
                            valueSet = true;
                        }
                        else if (((LiteralNode) objectNode).DataType.Fragment == "#boolean")
                        {
                            ParseBool(propertyInfo, obj, objectNode, predicateTriple);
                            valueSet = true;
                        }

                        else
                        {
                            log.Debug("unsupported type {0} found.", ((LiteralNode) objectNode).DataType.Fragment);
                        }
                    }
                }
            }
            else
            {
                // add is non-null only for List properties, so each node is appended to the new
                // list as a string.
                if (add != null)
                {
                    add.Invoke(propList, new[]
                                             {
                                                 objectNode.ToString().Replace(NameSpace, "sc:")
                                             });
                    valueSet = true;
                }
                else
                {
                    // Scalar references such as ParentId receive the URI text with NameSpace
                    // swapped for "sc:".
                    propertyInfo.SetValue(obj, objectNode.ToString().Replace(NameSpace, "sc:"), null);
                    valueSet = true;
                }
            }
            return objectNode;
        }

        /// <summary>
        /// Triples from a subject where the Predicate isn't rdf:type and the object isn't equal to the object type we're interested in.
        /// </summary>
        /// <typeparam name="TOutput"></typeparam>
        /// <param name="g"></param>
        /// <param name="inferedSubject"></param>
        /// <param name="rdfType"></param>
        /// <returns></returns>
        private static IEnumerable<Triple> GetSubjectTriples<TOutput>(Graph g, INode inferedSubject, IUriNode rdfType) where TOutput : AbstractKnowledge, new()
        {
            // Full URI of the requested type, compared with each object's ToString, so the prefix
            // must map to NameSpace for the match to hold.
            string matchType = NameSpace + typeof (TOutput).Name.Replace("Knowledge", "");

            var subjectTriples = g.GetTriplesWithSubjectPredicate(inferedSubject, rdfType);

            // Lazily filtered; the caller's Any() runs the query, and GetNewSubTypeObject gets the
            // filtered sequence.
            return subjectTriples.Where(t => t.Object.ToString() != matchType);
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and also accepts numeric strings; on failure the property
        /// keeps its value and the exception is logged with the triple.
        /// </summary>
        private static void ParseEnum(PropertyInfo pi, object obj, INode valNode, Triple idT)
        {
            LoggerEx log = LoggerEx.Instance;
            if (pi.PropertyType.IsEnum)
            {
                string enumValue = ((LiteralNode) valNode).Value;
                try
                {
                    pi.SetValue(obj, Enum.Parse(pi.PropertyType, enumValue), null);
                }
                catch (Exception ex)
                {
                    log.ErrorException(string.Format("Unable to parse as {0} as Enum {1} for Triple {2}", enumValue, pi.PropertyType, idT), ex);
                }
            }
        }

        /// <summary>
        /// bool.TryParse takes "true" or "false" in any case, but not "1" or "0".
        /// </summary>
        private static void ParseBool(PropertyInfo pi, object obj, INode valNode, Triple idT)
        {
            LoggerEx log = LoggerEx.Instance;
            if (pi.PropertyType == typeof (bool) || pi.PropertyType == typeof (bool?))
            {
                bool result;
                if (bool.TryParse(((LiteralNode) valNode).Value, out result))
                {
                    pi.SetValue(obj, result, null);
                }
                else
                {
                    // An unparsable value clears a nullable bool to null; a plain bool keeps its
                    // value, and the failure is logged.
                    if (pi.PropertyType == typeof (bool?))
                    {
                        pi.SetValue(obj, null, null);
                    }
                    else
                    {
                        log.Debug("Unable to parse as boolean object for Triple {0}", idT.ToString());
                    }
                }
            }
            else
            {
                log.Debug("C# Property type {0} conversion from XML #bool not supported", pi.PropertyType.ToString());
            }
        }

        /// <summary>
        /// Parses with NumberStyles.Any and invariant culture, so exponents such as 1e+20 and dot
        /// decimals are read whatever the thread culture.
        /// </summary>
        private static void ParseDecimal(PropertyInfo pi, object obj, INode valNode, Triple idT)
        {
            LoggerEx log = LoggerEx.Instance;
            if (pi.PropertyType == typeof (decimal))
            {
                decimal result;
                if (decimal.TryParse(((LiteralNode) valNode).Value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                {
                    pi.SetValue(obj, result, null);
                }
                else
                {
                    log.Debug("Unable to parse as decimal object for Triple {0}", idT.ToString());
                }
            }
            else if (pi.PropertyType == typeof (double))
            {
                double result;
                if (double.TryParse(((LiteralNode) valNode).Value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                {
                    pi.SetValue(obj, result, null);
                }
                else
                {
                    log.Debug("Unable to parse as double object for Triple {0}", idT.ToString());
                }
            }
            else if (pi.PropertyType == typeof (int))
            {
                int result;
                // With NumberStyles.Any, "5.0" parses as 5, while "5.5" fails and is only logged.
                if (int.TryParse(((LiteralNode) valNode).Value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                {
                    pi.SetValue(obj, result, null);
                }
                else
                {
                    log.Debug("Unable to parse as Int32 object for Triple {0}", idT.ToString());
                }
            }
            else
            {
                log.Debug("C# Property type {0} conversion from XML #decimal not supported", pi.PropertyType.ToString());
            }
        }
    }
}
