/*
 * Connection kinds; Ethernet is an alias of ethernet with the same value, 0.
 */
namespace PELVOVANIntegrations.Tools
{
    public enum NetworkConnectionTypes
    {
        ethernet,
        Ethernet = ethernet,
        wi_Fi,
        Ethernet_WiFi,
        DialUp
    }
}
