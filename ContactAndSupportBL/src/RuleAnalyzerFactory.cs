using MiteVel.Utilities.KeyUtilities;

namespace ContactAndSupportBL
{
    /// <summary>
    /// RuleAnalyzerCategory. To Describe the Category of the rule analyzer.
    /// </summary>
    public enum RuleAnalyzerCategory : uint
    {
        /// <summary>
        /// Zero is the value an unset field of this type holds, and the factory creates no analyzer
        /// for it.
        /// </summary>
        UNKOWN = 0,
        DATE_CHECK =  1,
        MACHINEID_CHECK = 2,
    }

    /// <summary>
    /// MachineIDRuleOperator. To Describe the Operator of the MachineIDRuleAnalyzer.
    /// </summary>
    public enum MachineIDRuleOperator
    {
        /// <summary>
        /// Zero is the value an unset field of this type holds.
        /// </summary>
        UNKNOWN = 0,
        EXCLUDE = 1,
        INCLUDE = 2,
    }

    /// <summary>
    /// RuleAnalyzerFactory. A factory to create special RuleAnalyzer.
    /// </summary>
    public class RuleAnalyzerFactory
    {
        /// <summary>
        /// CreateRuleAnalyzer static method;
        /// </summary>
        /// <param name="ruleNode">Rule node</param>
        /// <param name="checkCategory">Rule analyzer category.</param>
        /// <returns>Rule analyzer.</returns>
        public static RuleAnalyzer CreateRuleAnalyzer(XMLWrapper ruleNode, RuleAnalyzerCategory checkCategory)
        {
            RuleAnalyzer ruleAnalyzer = null;
            switch (checkCategory)
            {
                case RuleAnalyzerCategory.DATE_CHECK:
                    ruleAnalyzer = new DataTypeRuleAnalyzer(ruleNode);
                    break;
                case RuleAnalyzerCategory.MACHINEID_CHECK:
                    ruleAnalyzer = new MachineIDRuleAnalyzer(ruleNode);
                    break;
                // UNKOWN and any other value, including numbers cast to the enum, fall through
                // here and leave the result null, so callers must check for null.
                default:
                    break;
            }

            return ruleAnalyzer;
        }
    }
}
