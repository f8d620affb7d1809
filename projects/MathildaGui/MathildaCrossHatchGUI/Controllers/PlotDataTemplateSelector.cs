/*
 * Picks the WPF data template for the plot area from the runtime type of its item: AscanViewModel
 * gets AscanDataTemplate, CscanViewModel gets CscanDataTemplate, and anything else falls back to
 * the base selector.
 */
namespace MathildaCrossHatchGUI.Controllers
{
    using System.Windows;
    using System.Windows.Controls;
    using ViewModels;

    public class PlotDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AscanDataTemplate { get; set; }

        public DataTemplate CscanDataTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is AscanViewModel)
            {
                return AscanDataTemplate;
            }

            if (item is CscanViewModel)
            {
                return CscanDataTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
