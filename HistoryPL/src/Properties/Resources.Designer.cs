namespace HistoryPL.Properties
{
	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Resources
	{
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}
		
		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("HistoryPL.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		/// Overrides the current thread's CurrentUICulture property for all
		/// resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}
		
		internal static string _08_00_Header_1a
		{
			get
			{
				return ResourceManager.GetString("08.00_Header_1a", resourceCulture);
			}
		}
		
		internal static string _08_00_Header_1b
		{
			get
			{
				return ResourceManager.GetString("08.00_Header_1b", resourceCulture);
			}
		}
		
		internal static string _08_00_Header_1d
		{
			get
			{
				return ResourceManager.GetString("08.00_Header_1d", resourceCulture);
			}
		}
		
		internal static string _08_00_ItemAttriibute_4b_Auto
		{
			get
			{
				return ResourceManager.GetString("08.00_ItemAttriibute_4b_Auto", resourceCulture);
			}
		}
		
		internal static string _08_00_ItemAttriibute_4b_Manual
		{
			get
			{
				return ResourceManager.GetString("08.00_ItemAttriibute_4b_Manual", resourceCulture);
			}
		}
		
		internal static string _08_00_ListLengthControl_7
		{
			get
			{
				return ResourceManager.GetString("08.00_ListLengthControl_7", resourceCulture);
			}
		}
		
		internal static string _08_00_ListLengthControl_7a
		{
			get
			{
				return ResourceManager.GetString("08.00_ListLengthControl_7a", resourceCulture);
			}
		}
		
		internal static string _08_00_NavBar_A
		{
			get
			{
				return ResourceManager.GetString("08.00_NavBar_A", resourceCulture);
			}
		}
		
		internal static string _08_00_PageTitle_B
		{
			get
			{
				return ResourceManager.GetString("08.00_PageTitle_B", resourceCulture);
			}
		}
		
		internal static string _08_00_Section_11
		{
			get
			{
				return ResourceManager.GetString("08.00_Section_11", resourceCulture);
			}
		}
		
		internal static string _08_00_Section_13
		{
			get
			{
				return ResourceManager.GetString("08.00_Section_13", resourceCulture);
			}
		}
		
		internal static string _08_00_Section_2
		{
			get
			{
				return ResourceManager.GetString("08.00_Section_2", resourceCulture);
			}
		}
		
		internal static string _08_00_Section_2_All
		{
			get
			{
				return ResourceManager.GetString("08.00_Section_2_All", resourceCulture);
			}
		}
		
		internal static string _08_00_Section_2_Software
		{
			get
			{
				return ResourceManager.GetString("08.00_Section_2_Software", resourceCulture);
			}
		}
		
		internal static string _08_00_Section_2_SystemCare
		{
			get
			{
				return ResourceManager.GetString("08.00_Section_2_SystemCare", resourceCulture);
			}
		}
		
		internal static string _08_00_Section_5
		{
			get
			{
				return ResourceManager.GetString("08.00_Section_5", resourceCulture);
			}
		}
		
		internal static string _08_00_Section_8
		{
			get
			{
				return ResourceManager.GetString("08.00_Section_8", resourceCulture);
			}
		}
		
		internal static string _08_00_TextLink_3
		{
			get
			{
				return ResourceManager.GetString("08.00_TextLink_3", resourceCulture);
			}
		}
		
		internal static string _08_00_TextLink_6d
		{
			get
			{
				return ResourceManager.GetString("08.00_TextLink_6d", resourceCulture);
			}
		}
		
		internal static string _08_01_Header_1b
		{
			get
			{
				return ResourceManager.GetString("08.01_Header_1b", resourceCulture);
			}
		}
		
		internal static string _08_01_Header_1c
		{
			get
			{
				return ResourceManager.GetString("08.01_Header_1c", resourceCulture);
			}
		}
		
		internal static string _08_01_Header_1d
		{
			get
			{
				return ResourceManager.GetString("08.01_Header_1d", resourceCulture);
			}
		}
		
		internal static string _08_01_Method_SelfHeal
		{
			get
			{
				return ResourceManager.GetString("08.01_Method_SelfHeal", resourceCulture);
			}
		}
		
		internal static string _08_01_Method_VAU
		{
			get
			{
				return ResourceManager.GetString("08.01_Method_VAU", resourceCulture);
			}
		}
		
		internal static string _08_01_Method_VCAuto
		{
			get
			{
				return ResourceManager.GetString("08.01_Method_VCAuto", resourceCulture);
			}
		}
		
		internal static string _08_01_Method_VCManual
		{
			get
			{
				return ResourceManager.GetString("08.01_Method_VCManual", resourceCulture);
			}
		}
		
		internal static string _08_01_Method_VSSU
		{
			get
			{
				return ResourceManager.GetString("08.01_Method_VSSU", resourceCulture);
			}
		}
		
		internal static string _08_01_Section_2
		{
			get
			{
				return ResourceManager.GetString("08.01_Section_2", resourceCulture);
			}
		}
		
		internal static string _08_01_Text_4c_a
		{
			get
			{
				return ResourceManager.GetString("08.01_Text_4c_a", resourceCulture);
			}
		}
		
		internal static string _08_01_Text_4c_b
		{
			get
			{
				return ResourceManager.GetString("08.01_Text_4c_b", resourceCulture);
			}
		}
		
		internal static string _08_01_Text_4c_c
		{
			get
			{
				return ResourceManager.GetString("08.01_Text_4c_c", resourceCulture);
			}
		}
		
		internal static string _08_01_Text_4c_d
		{
			get
			{
				return ResourceManager.GetString("08.01_Text_4c_d", resourceCulture);
			}
		}
		
		internal static string _08_01_Text_4c_e
		{
			get
			{
				return ResourceManager.GetString("08.01_Text_4c_e", resourceCulture);
			}
		}
		
		internal static string _08_01_Text_4c_f
		{
			get
			{
				return ResourceManager.GetString("08.01_Text_4c_f", resourceCulture);
			}
		}
		
		internal static string _08_01_TextLink_3
		{
			get
			{
				return ResourceManager.GetString("08.01_TextLink_3", resourceCulture);
			}
		}
		
		internal static string _08_02_Button_2
		{
			get
			{
				return ResourceManager.GetString("08.02_Button_2", resourceCulture);
			}
		}
		
		internal static string _08_02_Button_3
		{
			get
			{
				return ResourceManager.GetString("08.02_Button_3", resourceCulture);
			}
		}
		
		internal static string _08_02_Message_1
		{
			get
			{
				return ResourceManager.GetString("08.02_Message_1", resourceCulture);
			}
		}
		
		internal static string _08_03_SaveDialog_Filter_1
		{
			get
			{
				return ResourceManager.GetString("08.03.SaveDialog_Filter_1", resourceCulture);
			}
		}
		
		internal static string ComputerInfoFormat
		{
			get
			{
				return ResourceManager.GetString("ComputerInfoFormat", resourceCulture);
			}
		}
	}
}
