using System;

namespace DrasaRio
{
	public class ModelNumberValidation
	{
		public string modelNumber;

		public ModelNumberValidation()
		{

		}

		/// <summary>
		/// Returns a boxed bool. An empty model number gives false, and a one-character model
		/// number is checked only for the other markers.
		/// </summary>
		public object IsDalvetiaModelNum()
		{
			bool validstatus = false;
			string moddelNumberCaps = modelNumber.ToUpper();

			if (moddelNumberCaps != System.String.Empty)
			{

				// Check to see if model number if valid
				if (((moddelNumberCaps.Length >= 2 && string.Compare(moddelNumberCaps.Substring(0, 2), "ST") == 0) || moddelNumberCaps.Contains("DALVETIA") == true))
				{
					validstatus = true;
				}

				else if (moddelNumberCaps.Contains("STM") || moddelNumberCaps.Contains("MAXTOR"))
				{
					validstatus = true;
				}
			}

			return validstatus;
		}
	}
}
