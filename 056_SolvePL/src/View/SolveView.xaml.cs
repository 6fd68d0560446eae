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
    /// SolveListView control을 정의합니다.
    /// </summary>
    public partial class SolveListView : UserControl, IPlugin
    {
        /// <summary>
        /// Localization 서비스
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// ViewModel 설정
        /// </summary>
        [Import]
        private SolveViewModel _viewModel
        {
            set
            {
                // The property is write-only. The view model is reachable only through DataContext
                // once MEF sets it.
                this.DataContext = value;
            }
        }

        /// <summary>
        /// 생성자
        /// </summary>
        public SolveListView()
        {
            // The constructor takes no parameters, so the localization service is available only
            // after MEF fills the field import.
            this.InitializeComponent();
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
            // GetTitle relies on _localizationService having been imported. On an uncomposed
            // instance it is null here.
            return (string)this._localizationService.GetLocalizedResource("", "07.00_PageTitle_C");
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

        }

		/// <summary>
		/// View IPlugin의 full screen 여부를 판단하기위해 Host가 참조하는 Shell state 반환
		/// </summary>
		public ShellState RequestedSize
		{
			// Panel state makes the host show this control as a panel instead of full screen.
			get { return ShellState.Panel; }
		}

        /// <summary>
        /// Main Area인 경우에 NavHub, 내부 Page인 경우에는 PageBookmark의 Key를 반환
        /// </summary>
        public string HubKey
        {
            get
            {
                // This uses the same hub key as the two list pages, so all three are grouped
                // together.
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
            // This help index is 0, unlike the 50000 returned by the list pages.
            get { return 0; }
        }
        /// <summary>
        /// Hub 이동시 Page 설정이 초기화 되지 않도록 구분하기 위한 키
        /// </summary>
        public bool SwitchPluginOnCreateBreadcrumb
        {
            // Returning true keeps settings when moving between hubs, the same as the list pages.
            get { return true; }
        }
        #endregion

    }
}
