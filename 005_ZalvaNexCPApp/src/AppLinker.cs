/*
 * Holds one process-wide linker that supplies the app and norm configuration XML and a group data
 * engine; SetCurrentAppLinker may be called only once, and a second call throws.
 */
using ZalvaNex.CP;
using ZalvaNex.DataEngine;
using System;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public abstract class AppLinker
    {
        public static AppLinker Current { get; private set; }

        public static void SetCurrentAppLinker(AppLinker linker)
        {
            if (Current != null)
            {
                throw new Exception("SetCurrentAppLinker只能执行一次！");
            }
            Current = linker;
        }

        public abstract XElement GetAppConfig();

        public abstract XElement GetNormConfig(int serviceState);

        /// <summary>
        /// By default every call returns a new base engine.
        /// </summary>
        public virtual GroupDataEngineBase GetGroupDataEngine()
        {
            return new GroupDataEngineBase();
        }
    }
}
