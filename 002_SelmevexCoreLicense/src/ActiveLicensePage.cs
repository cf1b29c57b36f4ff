using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Selmevex.Core.License
{
    /// <summary>
    /// 表单_已激活信息
    /// </summary>
    public partial class ActiveLicensePage : BasePage
    {
        /// <summary>
        /// ActiveLicensePage类构造函数
        /// </summary>
        public ActiveLicensePage()
        {
            InitializeComponent();

        }

        protected override void OnInitialized(EventArgs e)
        {
            if (Option.AutoQuit) // 用于自动关闭
            {
                // The timer is created on this page's Dispatcher, so the shutdown runs on the UI
                // thread about one second after initialization, once the page has had a chance to
                // show.
                DispatcherTimer timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, (a, b) =>
                {
                    Application.Current.Shutdown();
                }, Dispatcher);
                timer.Start();
            }


            // Base initialization runs after the timer is armed.
            base.OnInitialized(e);
        }
      


        #region==============【界面事件方法】====================

        /// <summary>
        /// 【事件】表单已加载
        /// </summary>
        private void NActiveLicensePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces WPF to re-query CanExecute so command-bound buttons reflect state right after
            // loading.
            CommandManager.InvalidateRequerySuggested(); // 刷新 CanExecute
        }

        #endregion
    }
}
