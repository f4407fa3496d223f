/*
 * Tracks one cloud plan for the current client. PlanName and PlanTitle are cached and persisted in
 * the client's UserLotterySettings under the NODENAME node, while PlanData, PDHCode and State live
 * only in memory. UpdateCloudPlan applies an XML server reply, mapping its Result attribute to a
 * CloudPlanState and replacing PlanData only when the content differs.
 */
using System;
using System.Xml.Linq;

using ZalvaNex;
using ZalvaNex.Security;

namespace ZalvaNex.CP.App {
    /// <summary>
    /// 云端方案数据管理类
    /// </summary>
    public class LotteryCloudPlanManager {
        private string _planData = "";
        private const string NODENAME = "LotteryCloudPlanManager";
        private string _planName;
        private string _planTitle;

        public event EventHandler CloudPlanChanged;

        public LotteryCloudPlanManager() {
        }

        /// <summary>
        /// Read once from the user's lottery settings and cached. This and PlanTitle need a
        /// logged-in CurrentClient, and the cache is not refreshed if the client changes.
        /// </summary>
        public string PlanName {
            get {
                if (this._planName == null) {
                    this._planName = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("PlanName", "", NODENAME);
                }
                return this._planName;
            }
            private set {
                if (this._planName == value) {
                    return;
                }
                this._planName = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("PlanName", value, NODENAME);
            }
        }

        public string PlanTitle {
            get {
                if (this._planTitle == null) {
                    this._planTitle = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("PlanTitle", "", NODENAME);
                }
                return this._planTitle;
            }
            private set {
                if (this._planTitle == value) {
                    return;
                }
                this._planTitle = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("PlanTitle", value, NODENAME);
            }
        }

        /// <summary>
        /// CloudPlanChanged fires on every assignment through this setter, even when the text is
        /// unchanged.
        /// </summary>
        public string PlanData {
            get {
                return this._planData;
            }
            private set {
                this._planData = value;
                if (this.CloudPlanChanged != null) {
                    this.CloudPlanChanged(this, new EventArgs());
                }
            }
        }

        public string PDHCode {
            get;
            private set;
        }

        public CloudPlanState State {
            get;
            private set;
        }

        /// <summary>
        /// Writing _planData directly clears the data without raising CloudPlanChanged;
        /// ResetCloudPlan does the same.
        /// </summary>
        public void SetNewCloudPlan(string planName) {
            this.PlanName = planName;
            this.PlanTitle = "";
            this._planData = "";
            this.PDHCode = "";
        }
        public void ResetCloudPlan() {
            this.State = CloudPlanState.Uninitialized;
            this._planData = "";
            this.PDHCode = "";
        }
        public void UpdateCloudPlan(XElement planDataXml) {
            // The update is dropped when a plan name is already stored and the reply names a
            // different one. With no name stored, the reply's PlanName is adopted.
            if (!string.IsNullOrWhiteSpace(this.PlanName) && this.PlanName != planDataXml.Attribute("PlanName").Value) { //只有与本地预存的方案相同时才认为更新有效

                return;
            }
            this.PlanName = planDataXml.Attribute("PlanName").Value; //使用服务端返回的plname

            XElement e = planDataXml.Element("UserDiggInfo");
            if (e != null) {
                UserDiggInfo info = new UserDiggInfo();
                info.LoadXml(e);
                if (!string.IsNullOrWhiteSpace(info.Title)) {
                    this.PlanTitle = info.Title;
                } else {
                    // When there is no title, the title becomes UserName, a hyphen and the current
                    // lottery's name.
                    this.PlanTitle = info.UserName + "-" + CoreApp.Current.CurrentLotteryInfo.Name;
                }
            } else {
                this.PlanTitle = "";
            }

            // Result 0 means no user plan, 4 means unauthorised, and anything other than 1 is an
            // error. The last two keep the raw text as PlanData and clear PDHCode, so the next
            // successful reply always counts as changed.
            string rs = planDataXml.Attribute("Result").Value;
            if (rs == "0") {
                this.State = CloudPlanState.Norm; //已返回，但无用户方案
            } else if (rs == "4") {
                this.PDHCode = "";
                this.PlanData = planDataXml.Value;
                this.State = CloudPlanState.Unauthorized;
            } else if (rs != "1") {
                this.PDHCode = "";
                this.PlanData = planDataXml.Value;
                this.State = CloudPlanState.Error;
            } else {
                // The SHA-256 of the raw text is compared with the stored hash. Only a change
                // decodes the Base64 text into PlanData and raises the event. The sound plays only
                // if earlier data existed, so the first load after a reset is silent.
                string pdhCode = Cryptography.EncryptSHA256(planDataXml.Value); //数据未改变时不更新数据
                if (pdhCode != this.PDHCode) {//数据部分发生变化
                    if (!string.IsNullOrWhiteSpace(this.PlanData)) {
                        CoreApp.Current.PlayDingdongSound();
                    }
                    this.PDHCode = pdhCode;
                    this.PlanData = StringFormat.GetBase64StringSource(planDataXml.Value);
                }
                this.State = CloudPlanState.Norm; //已收到新数据
            }
        }
    }
}
