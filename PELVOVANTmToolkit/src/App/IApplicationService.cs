using System.Collections.Generic;

#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.App
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.App
#else
namespace PELVOVANTmToolkit.App
#endif
{
    /// <summary>
    /// Resolves parts from the host's MEF container.
    /// </summary>
    public interface IApplicationService
    {
        List<T> GetManyInstancesOf<T>();
    }
}
