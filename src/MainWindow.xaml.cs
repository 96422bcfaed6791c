/*
 * Hosts a WebView2 page in the main window, keeps the app running in the notification area, and
 * writes a rolling log file. The constructor builds the UI, sets up logging, then runs Init, which
 * sets state, wires the shared and window events and starts navigation to the fixed start page;
 * finally it creates the tray icon. Each of these steps is guarded so that one failure does not
 * stop the rest. The navigation result swaps a loading indicator, the page and an error mask, and
 * a retry resets state and navigates again. Closing is always cancelled: the window either goes to
 * the tray or raises the choice window, whose buttons call back through MainEventManager.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrileDex.Components;
using PrileDex.Entity;
using PrileDex.Views;
using Serilog;
using log = Serilog.Log;
using WinForms = System.Windows.Forms;


namespace PrileDex
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fixed start page; SetWebViewSource navigates here on launch and on every retry, and the
        /// success handler records the resulting Source in sourceURL.
        /// </summary>
        private Uri defaultURL;
        private string sourceURL;
        private int urlIndex;
        private NetWorkClient netWorkClient;

        private WinForms.NotifyIcon _notifyIcon;
        private Page_PopTray popTray;

        /// <summary>
        /// True until the first trip to the tray, so the balloon tip appears only once after Init.
        /// </summary>
        private bool isFirstTray;
        /// <summary>
        /// Set by the RememberTray action; once it is true, the close button hides the window to
        /// the tray without asking.
        /// </summary>
        private bool isRememberTray;

        private bool isGetUrlsError;
        /// <summary>
        /// Set once SetWebViewSource has started the start-page navigation and cleared again by a
        /// retry; a failed navigation shows the network warning box only while it is set.
        /// </summary>
        private bool isLoadDefaultUrl;
        private List<string> sourceURLs;


        /// <summary>
        /// The logger is set up before Init so that Init's failures can be written to it, while a
        /// UI failure before that point can only be shown in a message box.
        /// </summary>
        public MainWindow()
        {
            try
            {
                // UI
                this.InitializeComponent();
            }
            catch (Exception e)
            {
                MessageBox.Show("组件初始化失败，请尝试使用管理员权限运行");
            }
            try
            {
                //  Init log
                InitLogger();
            }
            catch (Exception e)
            {
                MessageBox.Show("[InitLogger Error] 日志初始化失败,请检查运行环境是否正常");
            }
            try
            {
                Init();
            }
            catch (Exception e)
            {
                log.Error("[MainWindow]|[Init]" + e.Message);

            }

            // Tray creation sits outside any catch, so an exception here escapes the constructor.
            InitialTray();
        }

        public void Init()
        {
            try
            {
                // 初始化
                this.Title = "小桔AI助手";
                this.urlIndex = 1;
                this.isFirstTray = true;
                this.isRememberTray = false;

                this.isGetUrlsError = false;
                this.isLoadDefaultUrl = false;
                this.defaultURL = new Uri("https://srv.chatportal.example/#/?cid=23114");
                this.netWorkClient = new NetWorkClient();
                // One choice window is created here and reused for the whole run; it hides itself
                // instead of closing, so later Show calls on it stay valid.
                this.popTray = new Page_PopTray();
                this.sourceURLs = null;
            }
            catch (Exception e)
            {
                log.Error("[MainWindow]|[Init]" + e.Message);
                MessageBox.Show("web组件初始化失败" + e.Message);
            }
            try
            {
                // Calling Init a second time would add every handler again, and a single tray
                // request would then run ToTray twice.
                InitEvent();
            }
            catch (Exception e) 
            {
                log.Error($"[Init] [InitEvent] {e.Message}");
                MessageBox.Show("[InitEvent] 任务初始化失败");
            }

            // Started without awaiting, so Init returns while the WebView2 environment is still
            // being created; failures are reported by the catches inside.
            SetWebViewSource();
        }

        private async Task SetWebViewSource()
        {
            // If creating the environment fails, the error is only logged and shown, and the
            // CoreWebView2 accesses below then fail and are reported by their own catches.
            await InitializeWebView();
            try 
            {
                this.webview.CoreWebView2.Settings.IsStatusBarEnabled = false;  
            } 
            catch (Exception e)
            {
                log.Error($"[coreWebView2] InitError {e.Message}");
                MessageBox.Show($"[coreWebView2] InitError {e.Message}");
            }
             
            // On first launch Source is still null, so Equals is false and the Source setter
            // starts the navigation.
            try
            {
                // 重试时地址未变,给Source赋同一值不会导航,需直接重新导航
                if (this.defaultURL.Equals(this.webview.Source))
                {
                    this.webview.CoreWebView2.Navigate(this.defaultURL.AbsoluteUri);
                }
                else
                {
                    this.webview.Source = defaultURL;
                }
                // Set as soon as navigation has started, not when it completes.
                this.isLoadDefaultUrl = true;
            }
            catch (Exception e)
            {    
                log.Error($"[Set WebSource Error] {e.Message}");
                MessageBox.Show($"[Set WebSource Error] {e.Message}");
            }
        }
        /// <summary>
        /// 初始化webview
        /// </summary>
        /// <returns></returns>
        private async Task InitializeWebView()
        {
            try 
            { 
                // Asynchronously create a CoreWebView2Environment.
                await this.webview.EnsureCoreWebView2Async(null, null);
            }
            catch (Exception e) 
            {
                log.Error($"[InitializeWebView] {e.Message}");
                MessageBox.Show("[InitializeWebView] 创建环境失败，请尝试使用管理员权限运行");
            }
        }
        /// <summary>
        /// 事件初始化
        /// </summary>
        public void InitEvent()
        {
            MainEventManager.EventCloseMainWindow += CloseApp;
            MainEventManager.EventToTray += ToTray;
            MainEventManager.EventRememberTray += RememberTray;
            // This handler has to be attached before the first navigation finishes; Init runs
            // InitEvent before starting SetWebViewSource, which guarantees that order.
            this.webview.NavigationCompleted += Webview_NavigationCompleted;
            this.webview.KeyDown += this.Webview_KeyDown; 
            this.Activated += MainWindow_Activated;
            this.Closing += MainWindow_Closing;

        }
        #region 事件处理函数
        /// <summary>  
        /// Handle Event
        /// 1. NavigationComplete (依赖于webview初始化完成)
        /// </summary> 
        private void Webview_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                // 反馈状态
                if (e.IsSuccess)
                {
                    this.webview.Visibility = Visibility.Visible;
                    this.loadProcess.Visibility = Visibility.Hidden;
                    this.sourceURL = this.webview.Source.ToString(); // 记录响应的URL地址
                    // After the first success the handler detaches itself, so later page
                    // navigations no longer touch the indicator or the mask; every failure before
                    // that shows the mask.
                    this.webview.NavigationCompleted -= Webview_NavigationCompleted; 
                    return;
                }

                // On failure the page is hidden and the error mask takes its place.
                this.webview.Visibility = Visibility.Hidden;
                this.errorMask.Visibility = Visibility.Visible;
            
                // The warning box appears only after SetWebViewSource has started the start-page
                // navigation in the current attempt.
                if (isLoadDefaultUrl && !e.IsSuccess)
                {
                    MessageBox.Show("网络异常，请检查网络环境是否通畅");
                }         
            }
            catch (Exception ex)
            {
                log.Error("[MainWindow]|[Webview_NavigationCompleted]" + ex.Message);
                MessageBox.Show("服务器重定向失败");
            }
        }
        /// <summary>
        /// 设置PopTray之父元素 
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // Owner is reassigned on every activation, which keeps the choice window above this
            // window.
            this.popTray.Owner = this;

        }
        /// <summary>
        /// 点击X不退出,根据选择判断是否退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // 隐藏后快速操作关闭无效，但不影响操作逻辑
            e.Cancel = true;
            // Closing is cancelled on every path, so the X button never ends the process; only
            // CloseApp does.
            if (isRememberTray)
            {
                ToTray();
            } 
            else
            {
                // A window that has never been shown is Collapsed rather than Hidden, so the first
                // time the else branch runs and setting Visible shows it; after the choice window
                // has hidden itself, Show brings it back.
                if (this.popTray.Visibility == Visibility.Hidden)
                {
                    this.popTray.Show();
                }
                else
                {
                    this.popTray.Visibility = Visibility.Visible;
                }
            }

        }

        private void RememberTray()
        {
            isRememberTray = true;
        }

        private void ToTray()
        {
            // 隐藏窗体 
            this.Visibility = Visibility.Hidden;
            //  通知栏提示:第一次托盘显示成功后提示
            if (this.isFirstTray)
            {
                // 2000 is the tip timeout in milliseconds; the flag is cleared right after, so
                // later trips to the tray stay silent.
                this._notifyIcon.ShowBalloonTip(2000);
                this.isFirstTray = false;

            }
        }

        private void CloseApp()
        {

            // Reached through the EventCloseMainWindow action and through ClickQuit.
            Application.Current.Shutdown();
        }


        /// <summary>
        /// 默认功能按键禁用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Webview_KeyDown(object sender, KeyEventArgs e)
        {
            // Setting Handled stops any further default processing of these three keys inside the
            // web view.
            if (e.Key == Key.F5 ||
                e.Key == Key.F7 ||
                e.Key == Key.F12)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// 点击重试
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickReload(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restores the values Init sets, so the retry runs like a first launch;
                // isFirstTray and isRememberTray keep their current values.
                this.urlIndex = 1;
                this.isGetUrlsError = false;
                this.isLoadDefaultUrl = false;
                this.sourceURLs = null;

                this.errorMask.Visibility = Visibility.Hidden;
                this.loadProcess.Visibility = Visibility.Visible;

                // While no navigation has succeeded, the completion handler is still attached and
                // will swap the mask and page again.
                SetWebViewSource();
            }
            catch (Exception ex)
            {
                log.Error($"[ClickReload] {ex.Message}");
                MessageBox.Show("重新加载失败");
            }
        }

        private void ClickQuit(object sender, RoutedEventArgs e)
        {
            CloseApp();
        }
        #endregion

        /// <summary>
        /// 获取重定向后URL列表
        /// </summary>
        private async Task<List<string>> GetSourceURL()
        {
            try
            {
                // The request address is the configured base URL, a '?', and then the configured
                // query string; for example, base 'host/api' with query 'a=1' gives
                // 'host/api?a=1'.
                var response = await netWorkClient.GetAsync(
                    Properties.Settings.Default.GetURL + "?" +
                    Properties.Settings.Default.QueryParm);
                // A non-success status throws here and is handled by the catch below like any
                // other failure.
                response.EnsureSuccessStatusCode();

                string responseBody = await response.Content.ReadAsStringAsync();

                var uriDTORes = JsonSerializer.Deserialize<UriDTO>(responseBody);

                // Code and Msg are not checked; a reply without data throws on Data.Urls and also
                // ends up in the catch.
                return uriDTORes.Data.Urls;
            }
            catch (Exception e)
            {
                log.Error($"[MainWindow|GetSourceURL]" + e.Message);
                // Failure returns null rather than an empty list, and the flag records it.
                this.isGetUrlsError = true;
                return null;
            }
        }

        #region 日志初始化
        /// <summary>
        /// 日志初始化
        /// </summary>
        private void InitLogger()
        {
            // The log goes under the current user's roaming application-data folder.
            string logPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SoJo\ChatAI\logs\Log.txt";
            log.Logger = new Serilog.LoggerConfiguration()   //初始化Seri log
                    .MinimumLevel.Verbose()     //最低日志等级
                    .WriteTo.File(path: logPath,     //输出文件位置
                                  restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,     //最低输出等级
                                  outputTemplate: "[{Timestamp:yyyy-MM-dd HH:mm:ss}] [{Level:u3}] {Message:lj}{NewLine}{Exception}",      //日志内容格式
                                  rollOnFileSizeLimit: true,  //按大小切换文件
                                  fileSizeLimitBytes: 1024 * 10,     //文件上限大小10KB
                                  rollingInterval: Serilog.RollingInterval.Day,      //按天切换文件
                                  encoding: System.Text.Encoding.UTF8,     //编码
                                  retainedFileCountLimit: 10     //重用文件上限
                              )
                    .CreateLogger();    //创建
        }
        #endregion

        #region 托盘
        /// <summary>
        /// 托盘初始化
        /// </summary>
        private void InitialTray()
        {
            // ToTray uses this instance for its balloon tip, so ToTray must not run before this
            // method has.
            _notifyIcon = new WinForms.NotifyIcon();
            _notifyIcon.BalloonTipText = "服务运行中...";
            _notifyIcon.Text = "ChatAI中文";
            _notifyIcon.Visible = true;
            _notifyIcon.Icon = Resource.icon_logo;
            _notifyIcon.MouseClick += _notifyIcon_MouseClick;
        }

        /// <summary>
        /// 托盘图标点击:左键显示窗体,右键弹出菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _notifyIcon_MouseClick(object sender, WinForms.MouseEventArgs e)
        {
            // A left click restores the window only when it is not visible; while it is visible, a
            // left click does nothing here.
            if (e.Button == WinForms.MouseButtons.Left && this.Visibility != Visibility.Visible)
            {
                this.Visibility = Visibility.Visible;
                this.Activate();
            }
            if (e.Button == WinForms.MouseButtons.Right)
            {
                // FindResource throws if no resource named NotifyMenu is reachable from this
                // window.
                ContextMenu menu = (ContextMenu)this.FindResource("NotifyMenu");
                menu.IsOpen = true;
                Application.Current.MainWindow.Activate();
            }
        }
        #endregion
    }
}
