/*
 * Keeps the latest term plan text from the server and its state, and changes the plan only when
 * its content changes. UpdateTermPlan reads the Result attribute of the XML. For accepted content
 * it hashes the text to detect a change, then stores the output of GetBase64StringSource. That
 * store goes through the PlanData setter, which raises TermPlanChanged. ResetTermPlan clears the
 * fields directly, so it raises no event.
 */
using System;
using System.Xml.Linq;

using ZalvaNex.Security;
using ZalvaNex.CP;

namespace ZalvaNex.CP.App
{
    public enum TermPlanState
    { 
        Uninitialized,
        Norm,
        Error
    }

    public class LotteryTermPlanManager
    {
        public event EventHandler TermPlanChanged;

        public String PlanData { get { return this._planData; } private set { this._planData = value; if (TermPlanChanged != null) { TermPlanChanged(this, new EventArgs()); } } }

        private String _planData = "";

        /// <summary>
        /// 生成_planData的编码值
        /// </summary>
        public String PDHCode { get; private set; }

        public TermPlanState State { get; private set; }

        public void ResetTermPlan()
        {
            this.State = TermPlanState.Uninitialized;
            this._planData = "";
            this.PDHCode = "";
        }

        public void UpdateTermPlan(XElement planDataXml)
        {
            String qh = CoreApp.Current.CurrentClient.ServiceParent;
            // When the current client has no ServiceParent, nothing changes, not even State.
            if (String.IsNullOrWhiteSpace(qh))
            {
                return;
            }

            string result = planDataXml.Attribute("Result").Value;

            if (result == "0")
            {
                this.State = TermPlanState.Norm;
                return;
            }
            else if (result != "1")
            {
                this.PDHCode = "";
                this.PlanData = planDataXml.Value;
                this.State = TermPlanState.Error;
                return;
            }
            // The hash covers the raw element text, so an identical resend changes nothing;
            // clearing PDHCode on error or reset makes the next "1" count as new.
            String code = Cryptography.EncryptSHA256(planDataXml.Value);
            if (code != this.PDHCode)
            {
                // The sound plays only when replacing earlier data, not on the first load.
                if (!String.IsNullOrWhiteSpace(this.PlanData))
                {
                    CoreApp.Current.PlayDingdongSound(); ;
                }
                this.PDHCode = code;
                this.PlanData = StringFormat.GetBase64StringSource(planDataXml.Value,null);
            }
            this.State = TermPlanState.Norm;
        }
    }
}
