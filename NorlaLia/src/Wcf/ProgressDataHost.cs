/*
 * Hosts ProgressDataService for other processes through the shared process host.
 */
using WelbeLio.WcfHelper;

namespace NorlaLia.Wcf
{
    public class ProgressDataHost : ProcessWCFHost<ProgressDataService, IProgressDataContract>
    {
    }
}
