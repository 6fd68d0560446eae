/*
 * Chooses the data template for performance items. When the ITalneniaCommon service was resolved,
 * an OCCItemWithCommand whose help topic is MemoryCompactor, NetBooster or ProgramAccelerator gets
 * PremimumTemplate and any other such item gets NormalTemplate; otherwise the base selector
 * decides.
 */
using System.Windows;
using System.Windows.Controls;

namespace OneClickCarePL
{
    using OneClickCareAPI;
    using WelbeLio.App;
    using PELVOVANIntegrations.Tools;

    public class PerformanceItemTemplateSelector : DataTemplateSelector
    {
        private readonly ITalneniaCommon _iic;

        public PerformanceItemTemplateSelector()
        {
            // A failed lookup is caught so that the selector can still be built from XAML; _iic
            // then stays null and every item falls back to the base selector.
            try
            {
                // Try to get the common tool. Ideally, it will never be null.
                _iic = AppCore.ApplicationService.GetInstanceOf<ITalneniaCommon>();
            }
            catch (System.Exception)
            {
                _iic = null;
            }
        }

        public bool IsPremimumToolsRegistered
        {
            get
            {
                // False when the service is missing, otherwise the service's CanTalneniaRun;
                // SelectTemplate itself checks only whether the service exists.
                if (_iic == null) return false;

                return _iic.CanTalneniaRun;
            }
        }

        public DataTemplate NormalTemplate { get; set; }

        public DataTemplate PremimumTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (_iic == null)
            {
                return base.SelectTemplate(item, container);
            }

            var occitem = item as OCCItemWithCommand;
            if (occitem != null)
            {
                switch (occitem.OccItem.HelpTopic)
                {
                    case "MemoryCompactor":
                    case "NetBooster":
                    case "ProgramAccelerator":
                        return PremimumTemplate;
                }
                return NormalTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
