/*
 * Declares the name and description that every tool derived from this base must supply.
 */
namespace JalreZa
{
    public abstract partial class TalneniaBase
    {
        public abstract string ToolName { get; }

        public abstract string ToolDescription { get; }
    }
}
