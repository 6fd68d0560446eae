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
    /// ProgramListView control을 정의합니다.
    /// </summary>
    [Export(typeof(ProgramListView))]
    public partial class ProgramListView : Page, IPlugin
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
        private ProgramListViewModel ViewModel
        {
            get
            {
                return this._viewModel;
            }
            set
            {
                this._viewModel = value;
               // Keeping the field and DataContext in step means bindings never point at a
               // different model than the one the code holds.
               this.DataContext = value;
            }
        }
        ProgramListViewModel _viewModel;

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
				// The corner image binds to the shared list image view model, separate from the
				// page DataContext.
				this.RightBottomImage.DataContext = value;
			}
		}
		ListImageViewModel _baseViewModel;

        /// <summary>
        /// 생성자
        /// </summary>
        [ImportingConstructor]
        public ProgramListView(ILocalizationService localizationService, ProgramListViewModel viewModel)
        {
            // The controls from the XAML must exist before the BaseViewModel import setter touches
            // RightBottomImage.
            this.InitializeComponent();
            this._localizationService = localizationService;
            // This writes the field only, so DataContext stays unset until MEF assigns the
            // ViewModel property import.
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
            // The program list uses section key 07.00_Section_2, while the network list uses
            // 07.00_Section_3.
            return (string)this._localizationService.GetLocalizedResource("Solve", "07.00_Section_2");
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
            // This needs the imported navigation manager, so calling it before composition
            // finishes fails.
            this._navigationManager.NavigateTo(this, null);
        }

		/// <summary>
		/// View IPlugin의 full screen 여부를 판단하기위해 Host가 참조하는 Shell state 반환
		/// </summary>
		public ShellState RequestedSize
		{
			// Expanded makes the host show this page at full size rather than as a side panel.
			get { return ShellState.Expanded; }
		}

        /// <summary>
        /// Main Area인 경우에 NavHub, 내부 Page인 경우에는 PageBookmark의 Key를 반환
        /// </summary>
        public string HubKey
        {
            get
            {
                // Both list pages share this hub key, so they appear under the same hub.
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
            get { return 50000; }
        }
        /// <summary>
        /// Hub 이동시 Page 설정이 초기화 되지 않도록 구분하기 위한 키
        /// </summary>
        public bool SwitchPluginOnCreateBreadcrumb
        {
            // Returning true keeps page settings from being reset when the hub changes.
            get { return true; }
        }
        #endregion

    }
}
