/*
 * A WPF user control that lists the data plans held by the current client's norm manager and shows
 * the selected plan in an embedded sub page. When an item is picked in the list, that plan is
 * handed to the sub page. Group expressions raised by the sub page are raised again from this
 * control, with this control as the sender. The IPage members pass straight through to the sub
 * page, except that a plans-collection change first reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 计划追号页面：左侧计划列表，右侧为所选计划的预测子页面
    /// </summary>
    public partial class DataPlanPage : UserControl, IPage
    {
        public event EventHandler<RGBEventArgs> SendGroupExpression;

        public DataPlanPage()
        {
            InitializeComponent();
            this.DataPlanSubPage_Main.SendGroupExpression += DataPlanSubPage_Main_SendGroupExpression;
            LoadPlans();
        }

        /// <summary>
        /// 加载计划列表，保留当前所选计划（按名称），否则选中第一个
        /// </summary>
        private void LoadPlans()
        {
            // The current plan is read before the list is rebound, because rebinding and changing
            // the selection set CurrentPlan again through the selection handler.
            IDataPlan current = this.DataPlanSubPage_Main.CurrentPlan;
            List<IDataPlan> plans = CoreApp.CurApp.CurClient.NormManager.GetDataPlanList().OrderBy(x => x, PlanComparer.Default).ToList();
            this.ListBox_Plans.ItemsSource = plans;
            // Matching is by Name and not by reference, since each reload in the manager builds
            // new plan objects. If the old plan is gone or none was selected, the first plan is
            // used, and an empty list leaves the selection null.
            this.ListBox_Plans.SelectedItem = plans.FirstOrDefault(x => current != null && x.Name == current.Name) ?? plans.FirstOrDefault();
        }

        private void ListBox_Plans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IDataPlan plan = this.ListBox_Plans.SelectedItem as IDataPlan;
            // A null selection, from an empty or cleared list, is ignored, so the sub page keeps
            // its last plan.
            if (plan != null)
            {
                this.DataPlanSubPage_Main.CurrentPlan = plan;
            }
        }

        private void DataPlanSubPage_Main_SendGroupExpression(object sender, RGBEventArgs e)
        {
            if (this.SendGroupExpression != null)
            {
                this.SendGroupExpression(this, e);
            }
        }

        #region IPage成员
        public bool IsFrozen
        {
            get { return this.DataPlanSubPage_Main.IsFrozen; }
            set { this.DataPlanSubPage_Main.IsFrozen = value; }
        }

        public void Release()
        {
            this.DataPlanSubPage_Main.Release();
        }

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            // The list is reloaded before forwarding, so the sub page already holds the reselected
            // plan when it gets this notice.
            if (changeType == GlobalInfoType.PlansCollectionChange)
            {
                LoadPlans();
            }
            this.DataPlanSubPage_Main.NotifyChangedGlobalInfo(changeType, p);
        }

        public void ApplyChangedGlobalInfo()
        {
            this.DataPlanSubPage_Main.ApplyChangedGlobalInfo();
        }
        #endregion
    }
}
