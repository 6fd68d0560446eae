/*
 * MEF-exported view model whose only state is the configuration navigation manager passed to
 * SetNavigationManager, each call replacing the earlier one.
 */
#region Using Directives
using System.Runtime.Remoting.Channels;
using System.Windows.Controls;
using WelbeLio.Configuration;
using WelbeLio.UserAccountCheck;
#endregion

namespace NorlaLia.ViewModel
{
    [System.ComponentModel.Composition.Export]
    public class ConfigDetailViewModel
    {
        #region Constructors

        public ConfigDetailViewModel()
        {
        }

        #endregion
      
        private IConfigNavigationManager _navMgr;

        public void SetNavigationManager(IConfigNavigationManager navManager)
        {
            _navMgr = navManager;
        }
    }
}
