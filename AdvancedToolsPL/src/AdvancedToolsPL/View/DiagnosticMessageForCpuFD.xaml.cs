/*
 * Shows a message with Yes and No style buttons. No just closes the window. OK hides the window
 * and, when a launch URL is set, a browser service exists and a connection is allowed, fills a
 * local HTML template with values taken from the URL. It then writes the result to a temporary
 * page and opens that page with Process.Start. Exceptions in the page steps are swallowed, so the
 * window closes on every path.
 */
namespace AdvancedToolsPL.View
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Text;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;

	using WelbeLio.Localization;

	using VCPathManager = MiteVel.Utilities.VCUtilities.VCPathManager;

	/// <summary>
	/// Interaction logic for DiagnosticMessegeDialog.xaml
	/// </summary>
	public partial class DiagnosticMessageForCpuFD : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// The logger comes from a MEF import, which a window created with new does not receive, so
		/// the OK handler looks the logger up from the application service when it is null.
		/// </summary>
		[System.ComponentModel.Composition.Import]
		private WelbeLio.Logger.ILogger _logger;

		private string _messege = string.Empty;
		private string _launchUrl = string.Empty;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Messege
		{
			get
			{
				return _messege;
			}
			set
			{
				_messege = value;
				if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Messege"));
			}
		}
		public DiagnosticMessageForCpuFD(string message, string launchUrl)
		{
			// InitializeComponent runs first, so setting Messege afterwards raises PropertyChanged
			// for a view that already exists.
			InitializeComponent();
			_launchUrl = launchUrl;
			Messege = message;
		}
		#region btnNo_Click
		private void BtnNoClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
		#endregion

		#region BtnOkClick
		private void BtnOkClick(object sender, RoutedEventArgs e)
		{
			// Close at the end of the method runs whether or not the page was opened.
			this.Visibility = Visibility.Hidden; 
			if (!string.IsNullOrEmpty(_launchUrl))
			{
				WelbeLio.APIs.ILaunchBrowser browser = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.APIs.ILaunchBrowser>();
				if (browser != null)
				{
					// If the connection is not allowed, no page is written or opened and the
					// window just closes.
					if (browser.IsConnectionAllowed(true, true))
					{
						try
						{
							if (null == _logger)
							{
								_logger = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.Logger.ILogger>();
							}
							_logger.Log("CPU fan:" + _launchUrl, WelbeLio.Logger.Category.Info, WelbeLio.Logger.Priority.Medium);
							//Replace URL with info of machine
							ReplaceURLInLocalPage(_launchUrl);
							// This opens the file that ReplaceURLInLocalPage wrote, using the
							// default handler for its type. Any failure is absorbed by the empty
							// catch below.
							System.Diagnostics.Process.Start(VCPathManager.LocalPageTemp);
						}
						catch
						{
							//Please don't delete this code
						}


					}
				}
			}
			Close();
		}

		private void ReplaceURLInLocalPage(string URLPath)
		{
			try
			{
				StringBuilder template = new StringBuilder();
				using (StreamReader streamReader = new StreamReader(VCPathManager.LocalPage))
				{
					template.Append(streamReader.ReadToEnd());
					streamReader.Close();
				}
				string[] listBySum = URLPath.Split('?');
				template.Replace("$URLVlu$", listBySum[0]);
				string strNeed = listBySum[1];
				string[] paraList = strNeed.Split('&');
				string redirectVlu = "null";
				string regionVlu = "null";
				string languageVlu = "null";
				string language1Vlu = "null";
				string modelNameVlu = "null";
				string categoryVlu = "null";
				string productCodeVlu = "null";
				string serialVlu = "null";
				for (int i = 0; i < paraList.Length; i++)
				{
					string[] paraVlu = paraList[i].Split('=');
					// Names match exactly, including case, and unknown names are skipped. If a
					// name repeats, its last non-empty value wins, and only the text after the
					// first '=' up to any next '=' is kept.
					switch (paraVlu[0])
					{
						case "Redirect":
							if (!string.IsNullOrEmpty(paraVlu[1]))
							{
								redirectVlu = paraVlu[1];
							}
							break;
						case "Region":
							if (!string.IsNullOrEmpty(paraVlu[1]))
							{
								regionVlu = paraVlu[1];
							}
							break;
						case "OSLanguage":
							if (!string.IsNullOrEmpty(paraVlu[1]))
							{
								languageVlu = paraVlu[1];
							}
							break;
						case "OSLanguage1":
							if (!string.IsNullOrEmpty(paraVlu[1]))
							{
								language1Vlu = paraVlu[1];
							}
							break;
						case "ModelName":
							if (!string.IsNullOrEmpty(paraVlu[1]))
							{
								modelNameVlu = paraVlu[1];
							}
							break;
						case "Category":
							if (!string.IsNullOrEmpty(paraVlu[1]))
							{
								categoryVlu = paraVlu[1];
							}
							break;
						case "ProductCode":
							if (!string.IsNullOrEmpty(paraVlu[1]))
							{
								productCodeVlu = paraVlu[1];
							}
							break;
						case "Serial":
							if (!string.IsNullOrEmpty(paraVlu[1]))
							{
								serialVlu = paraVlu[1];
							}
							break;
						default:
							break;
					}

				}

				template.Replace("$redirectVlu$", redirectVlu);
				template.Replace("$regionVlu$", regionVlu);
				template.Replace("$languageVlu$", languageVlu);
				template.Replace("$language1Vlu$", language1Vlu);
				template.Replace("$modelNameVlu$", modelNameVlu);
				template.Replace("$categoryVlu$", categoryVlu);
				template.Replace("$productCodeVlu$", productCodeVlu);
				template.Replace("$serialVlu$", serialVlu);
				//creat a new file to store
				string filePath = VCPathManager.LocalPageTemp;
				// An old temp page is deleted before writing. WriteLine adds a trailing newline to
				// the template text.
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
				using (StreamWriter sw = new StreamWriter(filePath))
				{
					sw.WriteLine(template);
					sw.Flush();
					sw.Close();
				}
			}
			catch (Exception)
			{
				//Please don't delete this code
			}
		}
		#endregion
	}
}
