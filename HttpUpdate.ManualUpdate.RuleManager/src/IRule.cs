using WelbeLio.APIs;

namespace HttpUpdate.ManualUpdate.RuleManager
{
    /// RuleManager 规则接口
    public interface IRule
    {
        /// 规则信息
        RuleInfo Information { get; set; }

        /// 依据规则过滤补丁信息
        /// <returns>true/false</returns>
        bool IsSatisfied(object judgeVersions, PatchCategory patchCategory = PatchCategory.Option);
    }
}
