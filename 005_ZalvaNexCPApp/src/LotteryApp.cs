/*
 * Application object for the WPF client built on CoreApp. It reads configuration lazily from
 * AppLinker. On login it swaps the merged color dictionary to match the client's service level and
 * replaces the main window; on logoff it restores the login window. It also queues delegates onto
 * the UI dispatcher and plays optional sounds from the Resources\Sounds folder. _colorRes records
 * the dictionary merged at login so the next login or logoff can remove that exact instance.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Collections.Generic;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public class LotteryApp : CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>
    {
        /// <summary>
        /// The color dictionary currently merged into application resources, or null before login
        /// and after logoff.
        /// </summary>
        private ResourceDictionary _colorRes = null;
        private XElement _appConfig = null;

        public LotteryApp() { }

        /// <summary>
        /// 应用程序配置数据
        /// </summary>
        public override XElement AppConfig
        {
            get
            {
                // Fetched once and cached; if AppLinker returns null, the next read fetches again.
                if (_appConfig == null)
                    _appConfig = AppLinker.Current.GetAppConfig();
                return _appConfig;
            }
        }

        protected override CoreAppExtendProperties InitExtendProperties(XElement config)
        {
            // The config argument is not used; the properties are built from AppConfig.
            return new CoreAppExtendProperties(this.AppConfig);
        }

        /// <summary>
        /// 登录
        /// </summary>
        protected override void OnLogin(CoreClient newClient)
        {
            // A non-blank ServiceParent rewrites the full name as name, a fixed edition label,
            // then version.
            if (!string.IsNullOrWhiteSpace(newClient.ServiceParent))
            {
                base.AppFullName = base.AppName + " 团队免费版 " + base.AppVersion;
            }

            // Removing the previous dictionary keeps repeated logins from stacking color
            // resources.
            if (_colorRes != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(_colorRes);
            }

            // A non-negative service state selects a level-specific color file; a negative one
            // uses the plain Color.xaml.
            if (base.CurClient.ServiceState >= 0)
            {
                //超出皮肤范围，选择最大皮肤
                int mn = base.AllSoftLevels.Keys.Min();
                int mx = base.AllSoftLevels.Keys.Max();

                // Clamps the state into AllSoftLevels' key range: with keys 1..4, state 7 gives 4
                // and state 0 gives 1. Min and Max throw if there are no keys.
                int level = base.CurClient.ServiceState < mn ? mn : base.CurClient.ServiceState;
                level = level > mx ? mx : level;

                _colorRes = new ResourceDictionary();
                // Pack URI into the style assembly, so level 3 loads Color3.xaml.
                _colorRes.Source = new Uri("/ZalvaNex.CP.App.Style;Component/Color" + level + ".xaml", UriKind.RelativeOrAbsolute);
                Application.Current.Resources.MergedDictionaries.Add(_colorRes);

                // The theme override needs AllowSetThemeColor and a newClient service state
                // outside 0..2.
                if (base.ExtendProperties.AllowSetThemeColor && (newClient.ServiceState < 0 || newClient.ServiceState > 2))
                {
                    if (!string.IsNullOrWhiteSpace(newClient.ThemeColor))
                    {
                        //注销系统默认色
                        Application.Current.Resources.Remove(RGBGlobalResource.MainBrushKey);
                        // Add throws on an existing key, so the default brush is removed first;
                        // StyleService parses ThemeColor into the brush color.
                        Application.Current.Resources.Add(RGBGlobalResource.MainBrushKey, new System.Windows.Media.SolidColorBrush(ZalvaNex.Controls.StyleService.GetColor(newClient.ThemeColor)));
                    }
                }
            }
            else
            {
                // With no level, the base color file is merged and no theme color is applied.
                _colorRes = new ResourceDictionary();
                _colorRes.Source = new Uri("/ZalvaNex.CP.App.Style;Component/Color.xaml", UriKind.RelativeOrAbsolute);
                Application.Current.Resources.MergedDictionaries.Add(_colorRes);
            }

            // The new window becomes MainWindow and is shown before the old one closes, so the
            // closing window is no longer the application's main window.
            System.Windows.Window oldWindow = Application.Current.MainWindow;
            System.Windows.Window newWindow = new MainWindow();
            Application.Current.MainWindow = newWindow;
            newWindow.Show();

            if (oldWindow != null)
            {
                oldWindow.Close();
            }
        }

        /// <summary>
        /// 注销
        /// </summary>
        protected override void OnLogoff()
        {
            //注销系统默认色
            Application.Current.Resources.Remove(RGBGlobalResource.MainBrushKey);

            // Clearing the field lets the next login skip its removal step.
            if (_colorRes != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(_colorRes);
                _colorRes = null;
            }

            // Same window swap as login, but back to the login window.
            System.Windows.Window oldWindow = Application.Current.MainWindow;
            System.Windows.Window newWindow = new LoginWindow();
            Application.Current.MainWindow = newWindow;
            newWindow.Show();

            if (oldWindow != null)
            {
                oldWindow.Close();
            }
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        public override void Quit()
        {
            // Quitting only closes the main window; whether the process ends depends on the WPF
            // shutdown mode.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// 主线程上执行
        /// </summary>
        /// <param name="action"></param>
        public override void Invoke(Delegate action)
        {
            if (Application.Current != null)
            {
                // BeginInvoke queues the delegate and returns at once; with no Application the
                // action is dropped.
                Application.Current.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="message"></param>
        public override void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// 播放风格提示
        /// </summary>
        public override void PlayStartSound()
        {
            if (base.EnableSoundTip)
            {
                // The path is built from the application base directory, and Play returns without
                // waiting for the sound to finish.
                using (System.Media.SoundPlayer player = new System.Media.SoundPlayer(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Resources\Sounds\Startup.wav"))
                {
                    player.Play();
                }
            }
        }

        /// <summary>
        /// 播放风格提示
        /// </summary>
        public override void PlayNewNumbersSound()
        {
            // Same pattern as the startup sound, gated by EnableSoundTip.
            if (base.EnableSoundTip)
            {
                using (System.Media.SoundPlayer player = new System.Media.SoundPlayer(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Resources\Sounds\NewNumbers.wav"))
                {
                    player.Play();
                }
            }
        }

        /// <summary>
        /// 播放风格提示
        /// </summary>
        public override void PlayAlarmSound()
        {
            // Same pattern as the startup sound, gated by EnableSoundTip.
            if (base.EnableSoundTip)
            {
                using (System.Media.SoundPlayer player = new System.Media.SoundPlayer(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Resources\Sounds\Alarm.wav"))
                {
                    player.Play();
                }
            }
        }

        /// <summary>
        /// 播放风格提示
        /// </summary>
        public override void PlayDingdongSound()
        {
            // Same pattern as the startup sound, gated by EnableSoundTip.
            if (base.EnableSoundTip)
            {
                using (System.Media.SoundPlayer player = new System.Media.SoundPlayer(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Resources\Sounds\Dingdong.wav"))
                {
                    player.Play();
                }
            }
        }

        /// <summary>
        /// 显示更新说明
        /// </summary>
        public override void ShowUpdateNote()
        {
        }
    }
}
