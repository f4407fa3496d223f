/*
 * Wraps a SubServiceSaleInfo for display, with delete and edit commands built from the caller's
 * callbacks. A shared static map turns permission ids into labels, and ServicePermission uses it
 * to turn the source's comma-separated ids into a readable list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public class TermUserView
    {
        public static Dictionary<string,string> PermissionMap
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs once per app domain before first use, so HideSouShui is read only then. If it is
        /// set, id "2" is left out of the map.
        /// </summary>
        static TermUserView()
        {
            PermissionMap = new Dictionary<string, string>();
            PermissionMap.Add("1", "云端计划");
            
            if (!CoreApp.CurApp.ExtendProperties.HideSouShui)
            {
                PermissionMap.Add("2", "缩水组号");
            }            
            PermissionMap.Add("3", "综合分析");
        }

        public TermUserView(SubServiceSaleInfo sourceSubService,Action<object> deleteCallBack,Action<object> editCallBack)
        {
            if (sourceSubService == null)
            {
                // The source must not be null, because ServicePermission reads it without
                // checking.
                throw new Exception("sourceSubService不能为null。");
            }
            this.Source = sourceSubService;

            DeleteCommand = new ActionCommand(deleteCallBack,null);
            EditCommand = new ActionCommand(editCallBack, null);
        }

        public SubServiceSaleInfo Source
        {
            get;
            private set;
        }
                
        public string ServicePermission
        {
            get
            {
                // A null, empty or whitespace value returns a fixed text meaning no restriction.
                if (string.IsNullOrWhiteSpace(Source.ServicePermission))
                {
                    return "无任何限制";
                }

                // For "1,,5", empty entries are dropped. "1" becomes its label, and the unmapped
                // "5" is kept as is, so the result is the label, a full-width comma, then "5".
                var items = Source.ServicePermission.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
                StringBuilder builder = new StringBuilder();
                foreach(var gid in items)
                {                    
                    if(TermUserView.PermissionMap.ContainsKey(gid))
                    {
                        builder.Append(TermUserView.PermissionMap[gid]).Append("，");
                    }
                    else
                    {
                        builder.Append(gid).Append("，");
                    }
                }

                if (builder.Length > 0)
                {
                    // Removes the trailing separator. Input made only of commas leaves the builder
                    // empty and returns an empty string.
                    builder.Remove(builder.Length - 1, 1);
                }
                return builder.ToString();
            }
        }

        public ICommand DeleteCommand
        {
            get;
            set;
        }

        public ICommand EditCommand
        {
            get;
            set;
        }
        
    }
}
