/*
 * Small choice window shown when the main window's close button is pressed. Closing it only hides
 * it. Its to-tray and close handlers also hide it first and then raise MainEventManager's tray or
 * shutdown action, which the main window handles.
 */
using PrileDex.Components;
using System.Windows;
using System.Windows.Controls;

namespace PrileDex.Views
{
    /// <summary>
    /// Interaction logic for Page_PopTray.xaml
    /// </summary>
    public partial class Page_PopTray : Window
    {
        public Page_PopTray()
        {
            InitializeComponent();
            this.Closing += Page_PopTray_Closing;
       
        }

        private void Page_PopTray_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the single instance that the main window created usable for later
            // Show calls.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
        // 点击最小化右下角
        private void ClickBtnToTray(object sender, RoutedEventArgs e)
        {

            this.Visibility = Visibility.Hidden;
            MainEventManager.OnToTray();

        }
        // 点击x直接关闭
        private void ClickBtnClose(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            MainEventManager.OnCloseMainWindow();
        }
    }
}
