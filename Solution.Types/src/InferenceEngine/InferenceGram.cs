/*
 * Bundles lists of diagnostic, problem, solution and symptom knowledge with agent state and a
 * knowledge store version into one serializable object. The static Compare works as an equality
 * test rather than an ordering: it returns 0 when nothing differs and 1 otherwise, never a
 * negative value. It checks Diagnostics, Solutions, Problems, Symptoms and then Agent, stops at
 * the first difference and logs each step. KnowledgeStoreVersion takes no part in the comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Solution.Types.Helpers;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;

namespace Solution.Types.InferenceEngine
{
     [DataContract]
    [Serializable]
    public class InferenceGram
    {
        /// <summary>
        /// The lists start empty here, but DataContractSerializer does not run constructors, so a
        /// deserialized instance only has the lists present in the data.
        /// </summary>
        public InferenceGram()
        {
            Diagnostics = new List<DiagnosticActionKnowledge>();
            Problems = new List<ProblemKnowledge>();
            Solutions = new List<SolutionKnowledge>();
            Symptoms = new List<SymptomKnowledge>();
        }

        [DataMember]
        public List<DiagnosticActionKnowledge> Diagnostics { get; set; }
        [DataMember]
        public AgentKnowledge Agent { get; set; }
        [DataMember]
        public List<ProblemKnowledge> Problems { get; set; }
        [DataMember]
        public List<SolutionKnowledge> Solutions { get; set; }
        [DataMember]
        public List<SymptomKnowledge> Symptoms { get; set; }
        [DataMember]
        public int KnowledgeStoreVersion { get; set; }

        public static int Compare(InferenceGram x, InferenceGram y)
        {
            // Exactly one null argument counts as a difference.
            if ((x == null && y != null) || (x != null && y == null))
            {
                return 1;
            }

            if (x == null)
            {//both null
                return 0;
            }

            var logger = LoggerEx.Instance;

            logger.Debug("   Comparing Diagnostics items");
            var compareResult = CompareList(x.Diagnostics, y.Diagnostics);
            if (compareResult != 0)
            {
                return compareResult;
            }

            logger.Debug("   Comparing Solutions items");
            compareResult = CompareList(x.Solutions, y.Solutions);
            if (compareResult != 0)
            {
                return compareResult;
            }

            logger.Debug("   Comparing Problems items");
            compareResult = CompareList(x.Problems, y.Problems);
            if (compareResult != 0)
            {
                return compareResult;
            }

            logger.Debug("   Comparing Symptoms items");
            compareResult = CompareList(x.Symptoms, y.Symptoms);
            if (compareResult != 0)
            {
                return compareResult;
            }

            logger.Debug("   Comparing Agent items");
            // Agent is null-checked in CompareAgentData. A null Agent on one side only is
            // reported as a difference, and any error while comparing is logged and reported
            // as a difference.
            compareResult = CompareAgentData(x.Agent, y.Agent);
            if (compareResult != 0)
            {
                return compareResult;
            }

            logger.Debug("   No difference found during comparison of InferenceGram data.");
            return 0;
        }

        /// <summary>
        /// Compares the scalar members first, then the feedback lists, then the solution report.
        /// AlertedProblems and the members inherited from AbstractKnowledge are not compared, so
        /// two agents that differ only there give 0.
        /// </summary>
        public static int CompareAgentData(AgentKnowledge x, AgentKnowledge y)
        {
            var logger = LoggerEx.Instance;

            if ((x != null && y == null) || (x == null && y != null))
            {
                return 1;
            }

            if (x == null)
            {//both null
                return 0;
            }

            try
            {
                if (x.ProblemsResolved != y.ProblemsResolved ||
                    x.FacialExpression != y.FacialExpression ||
                    x.AgentState != y.AgentState)
                {
                    return 1;
                }

                int compareResult = CompareList(x.MissingFeedbacks, y.MissingFeedbacks);
                if (compareResult != 0)
                {
                    return compareResult;
                }

                compareResult = CompareList(x.InferredFeedbacks, y.InferredFeedbacks);
                if (compareResult != 0)
                {
                    return compareResult;
                }

                // RequestFeedbacks is matched by count plus an Equals search for each x item,
                // which ignores order.
                if (x.RequestFeedbacks.Count() != y.RequestFeedbacks.Count())
                {
                    return 1;
                }

                if (x.RequestFeedbacks.Any(
                        item => !y.RequestFeedbacks.Any(item2 => item.Equals(item2))))
                {
                    return 1;
                }

                compareResult = CompareSolutionReport(x.SolutionReport, y.SolutionReport);
                if (compareResult != 0)
                {
                    return compareResult;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Both null gives 0 and one null gives 1; otherwise all three members must match under the
        /// != operator.
        /// </summary>
        private static int CompareSolutionReport(SolutionReportKnowledge x, SolutionReportKnowledge y)
        {
            if ((x != null && y == null) || (x == null && y != null))
            {
                return 1;
            }

            if (x == null)
            {//both null
                return 0;
            }
            if (x.ResultText != y.ResultText ||
                x.Solution != y.Solution ||
                x.TimeStamp != y.TimeStamp)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 if either list is null, including when both are, so two InferenceGrams whose
        /// lists are both null still differ. Order is ignored: [a, b] against [b, a] gives 0.
        /// </summary>
        public static int CompareList<T>(IEnumerable<T> x, IEnumerable<T> y)
        {
            if (x == null || y == null)
            {
                return 1;
            }

            var xList = x.ToList();
            var yList = y.ToList();

            if (xList.Count() != yList.Count())
            {
                return 1;
            }

            // Contains uses the element type's IEquatable<T>.Equals, so for
            // DiagnosticActionKnowledge and SolutionKnowledge each check runs
            // CompareHelper.AreEqual with that type as T and ignores CreateDate.
            if (yList.Any(y1 => !x.Contains(y1)))
            {
                return 1;
            }

            return 0;
        }
    }
}
