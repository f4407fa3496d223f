using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;
using ZalvaNex.CP;
using ZalvaNex.CP.App;
using ZalvaNex.Tests.App;

namespace ZalvaNex.Tests.Norms
{
    /// <summary>
    /// The alarm manager reads the logged-in client. Its check (CheckDataAlarmAsync and the
    /// worker that counts omissions and streaks) starts a DispatcherTimer and raises NewAlarm
    /// through Application.Current.Dispatcher, so those methods cannot even be compiled here; the
    /// groups it watches are built without WPF, by its constructor and by UpdateGroupNorms, which
    /// its settings handler runs.
    /// </summary>
    [Collection("App")]
    public class AlarmManagerTests
    {
        [Fact]
        public void AlarmGroupsStartFromDefaultsAndThenFollowTheSavedSettings()
        {
            LotteryApp app = AppFixture.Instance.App;
            bool ownLogin = app.CurClient == null;
            if (ownLogin)
            {
                var client = new LotteryClient(3600) { ServiceState = -1, SessionID = "s2", SessionCode = "c2", UserInfo = new UserExtendInfo { UserName = "alarmtester" } };
                AppFixture.RunForeground(() => Assert.ThrowsAny<IOException>(() => app.Login(client)));
            }
            string path = app.CurClient.UserLotteryFolderPath + "AlarmSetting.xml";
            File.Delete(path);
            var manager = new LotteryAlarmManager();
            try
            {
                FieldInfo groupsField = typeof(LotteryAlarmManager).GetField("_alarmNormGroupList", BindingFlags.Instance | BindingFlags.NonPublic);
                var groups = (List<AlarmNormGroup>)groupsField.GetValue(manager);

                // One group per number, then one per play type covering several numbers. Digits 0-9:
                // a single digit alarms after 9 / 1 * 2 = 18 misses or a streak of ceil(log9(20)) = 2;
                // a group of n digits after 9 / n * 2 misses (integer division) or a streak of 2 * n.
                Assert.Equal(new[] { "万位警报", "千位警报", "百位警报", "十位警报", "个位警报", "五星", "后三" }, groups.Select(x => x.GroupName));
                Assert.Equal(new[] { "百位", "十位", "个位" }, groups[6].Norms.Select(x => x.Name));
                Assert.Equal(new[] { 18, 18, 18, 18, 18, 2, 6 }, groups.Select(x => x.Yilou));
                Assert.Equal(new[] { 2, 2, 2, 2, 2, 10, 6 }, groups.Select(x => x.Series));

                // What AlarmSettingWindow saves; a group naming a norm that no longer exists is dropped.
                var sum = new AlarmNormGroup(app.CurClient.NormManager.GetNorm("和值")) { CheckSeries = false, Yilou = 30, Series = 4 };
                XElement gone = sum.ToXml();
                gone.SetAttributeValue("GroupName", "旧指标警报");
                gone.Add(new XElement("Norm", "已删除的指标"));
                new XElement("Config", sum.ToXml(), gone).Save(path);
                manager.UpdateGroupNorms();

                AlarmNormGroup saved = ((List<AlarmNormGroup>)groupsField.GetValue(manager)).Single();
                Assert.Equal("和值警报", saved.GroupName);
                Assert.Same(app.CurClient.NormManager.GetNorm("和值"), saved.Norms.Single());
                Assert.Equal(new object[] { true, false, 30, 4 }, new object[] { saved.CheckYilou, saved.CheckSeries, saved.Yilou, saved.Series });
            }
            finally
            {
                // Detached so that later changes on the shared client do not reach the check.
                app.CurClient.AlarmSettingChanged -= Handler(manager, "Current_AlarmSettingChanged");
                app.CurClient.DataManager.DataSourceChanged -= Handler(manager, "DataManager_DataSourceChanged");
                File.Delete(path);
                if (ownLogin)
                {
                    Assert.ThrowsAny<IOException>(() => app.Logoff());
                }
            }
        }

        private static EventHandler<RGBEventArgs> Handler(LotteryAlarmManager manager, string name)
        {
            return (EventHandler<RGBEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<RGBEventArgs>), manager, name);
        }
    }
}
