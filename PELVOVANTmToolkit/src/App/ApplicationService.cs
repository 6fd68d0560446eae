using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.App
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.App
#else
namespace PELVOVANTmToolkit.App
#endif
{
    /// <summary>
    /// IApplicationService over the bootstrapper's container; parts added to its catalog later
    /// are found too.
    /// </summary>
    public class ApplicationService : IApplicationService
    {
        private readonly CompositionContainer _container;

        public ApplicationService(CompositionContainer container)
        {
            _container = container;
        }

        public List<T> GetManyInstancesOf<T>()
        {
            return _container.GetExportedValues<T>().ToList();
        }
    }
}
