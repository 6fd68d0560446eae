/*
 * Evaluates a machine-ID rule taken from an XML rule node. The constructor reads the node's
 * Operator attribute into an enum, and RunRuleAnalyzer sends the call to the include or the
 * exclude check. Each check gets the machine ID from SystemInformationWrapper. It then calls
 * FirstChild2 and NextSibling2 on _ruleNode and compares each Value attribute, parsed as an
 * unsigned integer, with that ID. The result says whether the rule lets the item show.
 */
using System;
using System.Linq;
using MiteVel.Utilities.KeyUtilities;

namespace ContactAndSupportBL
{
    /// <summary>
    /// MachineIDRuleAnalyzer is derived from RuleAnalyzer.
    /// </summary>
    class MachineIDRuleAnalyzer : RuleAnalyzer
    {
        /// <summary>
        /// Stays UNKNOWN when the node is null or its Operator attribute is neither "Include" nor
        /// "Exclude".
        /// </summary>
        private MachineIDRuleOperator _operator;

        /// <summary>
        /// Construct a new instance of MachineIDRuleAnalyzer object.
        /// </summary>
        /// <param name="ruleNode">A rule element.</param>
        public MachineIDRuleAnalyzer(XMLWrapper ruleNode)
        {
            this._ruleNode = ruleNode;
            this.GetOperands();
        }
        private void GetOperands()
        {
            if (_ruleNode != null)
            {
                _operator = TurnToOperatorEnum(_ruleNode.GetAttrValue("Operator"));
            }
        }

        /// <summary>
        /// Parse String to MachineIDRuleOperator
        /// </summary>
        /// <param name="strOperator">The string of Operator.</param>
        private MachineIDRuleOperator TurnToOperatorEnum(string strOperator)
        {
            MachineIDRuleOperator resultOperator = MachineIDRuleOperator.UNKNOWN;
            switch (strOperator)
            {
                // Matching is exact and case-sensitive, so "include" falls to the default and
                // gives UNKNOWN.
                case "Include":
                    resultOperator = MachineIDRuleOperator.INCLUDE;
                    break;
                case "Exclude":
                    resultOperator = MachineIDRuleOperator.EXCLUDE;
                    break;
                default:
                    break;
            }
            return resultOperator;
        }

        /// <summary>
        /// Excute the Include operate.
        /// </summary>
        private bool IncludeOperate()
        {
            bool visibaleFlag = false;

            bool rr = false;
            rr = _ruleNode.FirstChild2();
            // When FirstChild2 returns false there are no values to check, and include passes.
            if (!rr)
            {
                visibaleFlag = true;
            }
            else
            {
                BravafenUtilsWrapper.SonyMachineIDEnum machineIDEnum = 0;
                SystemInformationWrapper.Instance.GetMachineID(ref machineIDEnum);
                string strTemp = string.Empty;
                do
                {
                    strTemp = this._ruleNode.GetAttrValue("Value");
                    // An empty Value matches any machine. A non-numeric Value makes
                    // Convert.ToUInt32 throw FormatException. For example, Value "3" matches only
                    // when the machine ID casts to 3.
                    if (strTemp == string.Empty || (uint)machineIDEnum == Convert.ToUInt32(strTemp))
                    {
                        visibaleFlag = true;
                        break;
                    }
                } while (this._ruleNode.NextSibling2());
            }

            return visibaleFlag;
        }

        /// <summary>
        /// Exclude operater.
        /// </summary>
        private bool ExcludeOperate()
        {
            // Starts true, so the machine is shown unless a listed value equals its ID.
            bool visibaleFlag = true;

            bool rr = false;
            rr = base._ruleNode.FirstChild2();
            if (!rr)
            {
                visibaleFlag = true;
            }
            else
            {
                BravafenUtilsWrapper.SonyMachineIDEnum machineIDEnum = 0;
                SystemInformationWrapper.Instance.GetMachineID(ref machineIDEnum);
                string strTemp = string.Empty;
                do
                {
                    strTemp = this._ruleNode.GetAttrValue("Value");
                    // Unlike include, an empty Value is skipped here rather than matching, so it
                    // never excludes a machine.
                    if (strTemp != string.Empty && (uint)machineIDEnum == Convert.ToUInt32(strTemp))
                    {
                        visibaleFlag = false;
                        break;
                    }
                } while (this._ruleNode.NextSibling2());
            }

            return visibaleFlag;
        }

        /// <summary>
        /// Run the rule.
        /// </summary>
        public override bool RunRuleAnalyzer()
        {
            // This default is also the result for UNKNOWN, so a rule with an unrecognized operator
            // never hides anything.
            bool retValue = true;
            switch (this._operator)
            {
                case MachineIDRuleOperator.INCLUDE:
                    retValue = this.IncludeOperate();
                    break;
                case MachineIDRuleOperator.EXCLUDE:
                    retValue = this.ExcludeOperate();
                    break;
            }

            return retValue;
        }
    }
}
