/*
 * Declares no members; instances carry no data.
 */
namespace WelbeLio.APIs
{
    public class RuleInfo
    {
    }
}
