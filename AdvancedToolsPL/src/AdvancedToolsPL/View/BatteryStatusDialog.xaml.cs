/*
 * Shows the health of one battery, or of an internal and an external battery, as a localized
 * headline and description. A constructor maps each BatterHealthStatusEnum value to keys under
 * "AdvancedTools" and stores the texts in plain properties. It does this before
 * InitializeComponent, because the properties raise no change notification and anything reading
 * them while the window loads only sees values already set. The OK button closes the window.
 */
namespace AdvancedToolsPL.View
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using AdvancedToolsPL.View;
	using WelbeLio.HighPrivilegeCommonFunc;
	using WelbeLio.Localization;

	/// <summary>
	/// Interaction logic for BatteryStatusDialog.xaml
	/// </summary>
	public partial class BatteryStatusDialog : Window
	{
		/// <summary>
		/// Backing fields for the properties below. Result, MainMessage and MessageDescription
		/// describe the internal or only battery; the External ones describe the second battery.
		/// _isExternalBatteryAvail stays false unless the two-battery constructor runs.
		/// </summary>
		private BatterHealthStatusEnum _result;
		private BatterHealthStatusEnum _resultExternal;
		private string _mainMessage;
		private string _messsageDescriptin;
		private string _mainMessageExternal;
		private string _messsageDescriptinExternal;
		private bool _isExternalBatteryAvail;

		public BatterHealthStatusEnum Result { get => _result; set => _result = value; }
		public BatterHealthStatusEnum ResultExternal { get => _resultExternal; set => _resultExternal = value; }
		public string MainMessage { get => _mainMessage; set => _mainMessage = value; }
		public string MessageDescription { get => _messsageDescriptin; set => _messsageDescriptin = value; }
		public string MainMessageExternal { get => _mainMessageExternal; set => _mainMessageExternal = value; }
		public string MessageDescriptionExternal { get => _messsageDescriptinExternal; set => _messsageDescriptinExternal = value; }
		public bool IsExternalBatteryAvail { get => _isExternalBatteryAvail; set => _isExternalBatteryAvail = value; }

		public BatteryStatusDialog(BatterHealthStatusEnum batteryStatus, ILocalizationService localizationService)
		{
			String message = "";
			String messageDescription = "";
			// Each GetLocalizedResource result is turned into text with ToString, so the service
			// must return a non-null object for every key used here.
			this.Result = batteryStatus;
			switch (batteryStatus)
			{
				case BatterHealthStatusEnum.Excellent:
					message = localizationService.GetLocalizedResource("AdvancedTools", "BatteryIsExcellent").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagExcellentMsg").ToString();
					break;
				case BatterHealthStatusEnum.Good:
					message = localizationService.GetLocalizedResource("AdvancedTools", "BatteryIsGood").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagGoodMsg").ToString();
					break;
				case BatterHealthStatusEnum.Poor:
					message = localizationService.GetLocalizedResource("AdvancedTools", "BatteryIsPoor").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagPoorMsg").ToString();
					break;
				case BatterHealthStatusEnum.Critical:
					message = localizationService.GetLocalizedResource("AdvancedTools", "BatteryIsCritical").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagCriticalMsg").ToString();
					break;
				// None reuses the Critical headline and leaves the description empty. A value
				// outside the five cases leaves both texts as empty strings.
				case BatterHealthStatusEnum.None:
					message = localizationService.GetLocalizedResource("AdvancedTools", "BatteryIsCritical").ToString();
					break;
			}
			this.MainMessage = message;
			this.MessageDescription = messageDescription;
			InitializeComponent();
		}

		/// <summary>
		/// The external battery is handled first, then the same message locals are reused for the
		/// internal battery. Both batteries share the description keys; only the headline keys
		/// differ by battery.
		/// </summary>
		public BatteryStatusDialog(BatterHealthStatusEnum internalBatteryStatus, BatterHealthStatusEnum externalBatteryStatus, ILocalizationService localizationService)
		{
			this.ResultExternal = externalBatteryStatus;
			this.Result = internalBatteryStatus;
			this.IsExternalBatteryAvail = true;
			String message = "";
			String messageDescription = "";
			switch (externalBatteryStatus)
			{
				case BatterHealthStatusEnum.Excellent:
					message = localizationService.GetLocalizedResource("AdvancedTools", "ExternalBatteryIsExcellent").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagExcellentMsg").ToString();
					break;
				case BatterHealthStatusEnum.Good:
					message = localizationService.GetLocalizedResource("AdvancedTools", "ExternalBatteryIsGood").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagGoodMsg").ToString();
					break;
				case BatterHealthStatusEnum.Poor:
					message = localizationService.GetLocalizedResource("AdvancedTools", "ExternalBatteryIsPoor").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagPoorMsg").ToString();
					break;
				case BatterHealthStatusEnum.Critical:
					message = localizationService.GetLocalizedResource("AdvancedTools", "ExternalBatteryIsCritical").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagCriticalMsg").ToString();
					break;
				// For an external None, messageDescription keeps its initial empty value, because
				// nothing has been assigned to it yet.
				case BatterHealthStatusEnum.None:
					message = localizationService.GetLocalizedResource("AdvancedTools", "BatteryIsNotExisted").ToString();
					break;
			}
			this.MainMessageExternal = message;
			this.MessageDescriptionExternal = messageDescription;

			switch (internalBatteryStatus)
			{
				case BatterHealthStatusEnum.Excellent:
					message = localizationService.GetLocalizedResource("AdvancedTools", "InternalBatteryIsExcellent").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagExcellentMsg").ToString();
					break;
				case BatterHealthStatusEnum.Good:
					message = localizationService.GetLocalizedResource("AdvancedTools", "InternalBatteryIsGood").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagGoodMsg").ToString();
					break;
				case BatterHealthStatusEnum.Poor:
					message = localizationService.GetLocalizedResource("AdvancedTools", "InternalBatteryIsPoor").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagPoorMsg").ToString();
					break;
				case BatterHealthStatusEnum.Critical:
					message = localizationService.GetLocalizedResource("AdvancedTools", "InternalBatteryIsCritical").ToString();
					messageDescription = localizationService.GetLocalizedResource("AdvancedTools", "BatteryDiagCriticalMsg").ToString();
					break;
				// The description must be cleared here, because the locals still hold the external
				// texts. For example, with external Good and internal None, MessageDescription
				// would otherwise show the Good description.
				case BatterHealthStatusEnum.None:
					message = localizationService.GetLocalizedResource("AdvancedTools", "BatteryIsNotExisted").ToString();
					messageDescription = "";
					break;
			}
			// MainMessage and MessageDescription always hold the internal battery's texts in this
			// constructor, and the External properties hold the other battery's.
			this.MainMessage = message;
			this.MessageDescription = messageDescription;
			InitializeComponent();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

	}
}
