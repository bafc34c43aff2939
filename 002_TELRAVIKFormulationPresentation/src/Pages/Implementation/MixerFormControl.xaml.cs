/*
 * Code-behind for a WPF control that reads an optional capacity from a text box and passes it to
 * the page's AddMixer, triggered by the add button or the Return key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.Convert;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// MixerFormControl.xaml 的交互逻辑
    /// </summary>
    public partial class MixerFormControl : UserControl
    {
        private IMixerFormPage _mixerFormPage = null;

        public MixerFormControl(MixerFormPage mixerFormPage)
        {
            _mixerFormPage = mixerFormPage;
            InitializeComponent();
            // Clearing first means LanguageUtil's dictionary is the only merged language resource.
            this.LanguageResource.MergedDictionaries.Clear();
            this.LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            AddMixer();
        }

        private void AddMixer()
        {
            double? capacity = null;
            if(!string.IsNullOrEmpty(this.tbx_capacity.Text))
            {
                capacity = ConvertUtil.ToDouble(this.tbx_capacity.Text);
            }
            this._mixerFormPage.AddMixer(capacity);

        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Return takes the same path as the add button.
            if (e.Key == Key.Return)
            {
                AddMixer();
            }
        }
    }
}
