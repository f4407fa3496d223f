/*
 * Wraps a SubServiceSaleInfo for display, with delete and edit commands built from caller
 * callbacks and a readable permission text. The static map from permission codes to labels is
 * built once when the type is first used, and code 2 is left out when HideSouShui is set;
 * ServicePermission translates each comma-separated code through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using ZalvaNex.Controls;
using ZalvaNex.CP;

namespace ZalvaNex.CP.App
{
    public class TermUserView
    {
        public static Dictionary<string, string> PermissionMap { get; private set; }
        /// <summary>
        /// Reads CoreApp.Current during type initialization, so that must be set before this type
        /// is first used, and later changes to HideSouShui are not reflected in the map.
        /// </summary>
        static TermUserView()
        {
            PermissionMap = new Dictionary<string, string>();
            PermissionMap.Add("1", "云端计划");
            if (!CoreApp.Current.ExtendProperties.HideSouShui)
            {
                PermissionMap.Add("2", "缩水组号");
            }
            PermissionMap.Add("3", "综合分析");
        }

        public TermUserView(SubServiceSaleInfo sourceSubService, Action<object> deleteCallBack, Action<object> editCallBack)
        {
            // Rejecting null here lets ServicePermission read Source without further checks.
            if (sourceSubService == null)
            {
                throw new Exception("sourceSubService不能为null。");
            }
            this.Source = sourceSubService;
            this.DeleteCommand = new ActionCommand(deleteCallBack, null);
            this.EditCommand = new ActionCommand(editCallBack, null);
        }

        public SubServiceSaleInfo Source { get; private set; }

        public string ServicePermission
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.Source.ServicePermission))
                {
                    return "无任何限制";
                }
                // For example "1,,9" splits into 1 and 9 and yields the label for 1, a full-width
                // comma, then 9, because codes missing from the map are shown as they are.
                var permission = this.Source.ServicePermission.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var build = new StringBuilder();
                foreach (var p in permission)
                {
                    if (PermissionMap.ContainsKey(p))
                    {
                        build.Append(PermissionMap[p]).Append("，");
                    }
                    else
                    {
                        build.Append(p).Append("，");
                    }
                }
                if (build.Length > 0)
                {
                    // Drops the trailing separator; a string made only of commas leaves the
                    // builder empty and yields an empty result.
                    build.Remove(build.Length - 1, 1);
                }
                return build.ToString();
            }
        }

        public ICommand DeleteCommand { get; set; }

        public ICommand EditCommand { get; set; }
    }
}
