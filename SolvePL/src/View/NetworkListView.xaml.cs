using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using WelbeLio.BaseClasses;
using SolvePL.ViewModel;

namespace SolvePL.View
{
    /// <summary>
    /// NetworkListView control을 정의합니다.
    /// </summary>
    [PluginExport("NetworkListView", "02.00_MenuItem_7", "07.00_Section_3", PluginType.Screen, "Solve", 10, "SOLVE_HUB", "", "")]
    [Export(typeof(NetworkListView))]
    public partial class NetworkListView : Page, IPlugin
    {
        /// <summary>
        /// Localization 서비스
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Navigation manager를 가져옵니다.
        /// </summary>
        [Import]
        private INavigationManager _navigationManager;

        /// <summary>
        /// Parent plugin
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin = null;

        /// <summary>
        /// ViewModel 설정
        /// </summary>
        [Import]
        private NetworkListViewModel ViewModel
        {
            get
            {
                return this._viewModel;
            }
            set
            {
                // The field and DataContext are set together, so the bindings always follow the
                // imported view model.
                this._viewModel = value;
                this.DataContext = value;
            }
        }
        NetworkListViewModel _viewModel;

		/// <summary>
		/// BaseViewModel 설정
		/// </summary>
		[Import]
		private ListImageViewModel BaseViewModel
		{
			get
			{
				return this._baseViewModel;
			}
			set
			{
				this._baseViewModel = value;
				// Only the corner image gets this view model. The rest of the page keeps the
				// NetworkListViewModel DataContext.
				this.RightBottomImage.DataContext = value;
			}
		}
		ListImageViewModel _baseViewModel;

        /// <summary>
        /// 생성자
        /// </summary>
        [ImportingConstructor]
        public NetworkListView(ILocalizationService localizationService, NetworkListViewModel viewModel)
        {
            // InitializeComponent must run first so that RightBottomImage exists before MEF sets
            // BaseViewModel, whose setter writes to it.
            this.InitializeComponent();
            this._localizationService = localizationService;
            // This writes the backing field, not the ViewModel property, so DataContext is not set
            // here. It is set only when MEF later satisfies the [Import] on ViewModel.
            this._viewModel = viewModel;
        }

        #region 인터페이스 구현
        /// <summary>
        /// UI view 반환
        /// </summary>
        /// <returns>UIElement</returns>
        public UIElement GetUIView()
        {
            return this;
        }

        /// <summary>
        /// a title for UI view 반환
        /// </summary>
        /// <returns>string</returns>
        public string GetTitle()
        {
            // This depends on _localizationService being non-null. The constructor sets it, and
            // the field import may replace it after construction.
            return (string)this._localizationService.GetLocalizedResource("Solve", "07.00_Section_3");
        }

        /// <summary>
        /// Parent IPlugin 반환
        /// </summary>
        /// <returns>NavItem</returns>
        public NavItem GetParent()
        {
            return null;
        }

        /// <summary>
        /// Parent IPlugin 등록
        /// </summary>
        /// <param name="plugin">parent plugin</param>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            this._parentPlugin = plugin;
        }

        /// <summary>
        /// View IPlugin 데이터 설정
        /// </summary>
        /// <param name="data">object data</param>
        public void SetData(object data)
        {

        }

        /// <summary>
        /// 이동 요청
        /// </summary>
        public void NavigateToView()
        {
            // _navigationManager comes only from the field import, so this works only on an
            // instance composed by MEF.
            this._navigationManager.NavigateTo(this, null);
        }

		/// <summary>
		/// View IPlugin의 full screen 여부를 판단하기위해 Host가 참조하는 Shell state 반환
		/// </summary>
		public ShellState RequestedSize
		{
			// Expanded tells the host to show this page at full size, unlike the Panel state used
			// by SolveListView.
			get { return ShellState.Expanded; }
		}

        /// <summary>
        /// Main Area인 경우에 NavHub, 내부 Page인 경우에는 PageBookmark의 Key를 반환
        /// </summary>
        public string HubKey
        {
            get
            {
                // This must match the hub key given in the PluginExport attribute so the page is
                // grouped under that hub.
                return "02.00_MenuItem_7";
            }
        }

        /// <summary>
        /// Help File 위치를 반환 한다.
        /// </summary>
        public string HelpFilePath
        {
            get { return ""; }
        }

        /// <summary>
        /// Help File Index를 반환 한다.
        /// </summary>
        public int HelpFileIndex
        {
            // The help index is fixed. It is returned together with an empty help path.
            get { return 50000; }
        }

        /// <summary>
        /// Hub 이동시 Page 설정이 초기화 되지 않도록 구분하기 위한 키
        /// </summary>
        public bool SwitchPluginOnCreateBreadcrumb
        {
            // Returning true tells the host to keep this page's settings when moving between hubs.
            get { return true; }
        }
        #endregion

    }
}
