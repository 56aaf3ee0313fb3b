/*
 * A user control whose icon opens a popup when clicked; the popup shows whatever object is set in
 * PopupContent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Nexo_Import_Towarow_XLS
{
    public partial class HelpIcon : UserControl
    {
        public object PopupContent
        {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        /// <summary>
        /// The default is null, so the popup's DataContext is null until content is assigned.
        /// </summary>
        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register("PopupContent", typeof(object), typeof(HelpIcon), new PropertyMetadata(null));

        public HelpIcon()
        {
            InitializeComponent();
        }

        private void IconBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ustawiamy DataContext na źródło PopupContent, aby bindingi w środku działały
            HelpPopup.DataContext = this.PopupContent;
            HelpPopup.IsOpen = true;
            // Marking the click as handled stops it from bubbling up to parent elements.
            e.Handled = true;
        }
    }
}
