/*
 * Loads configuration XML from the application's embedded resources: it merges the app and brand
 * configs under one new root, and picks a norm config file from a service state clamped into a
 * fixed range.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.IO;

namespace ZalvaNex.CP.App
{
    public class ApplicationLinker : AppLinker
    {
        public override XElement GetAppConfig()
        {
            XElement appConfig = XElement.Load(Application.GetResourceStream(new Uri("Configs/AppConfig.xml", UriKind.Relative)).Stream);
            XElement brandConfig = XElement.Load(Application.GetResourceStream(new Uri("/ZalvaNex.CP.App.Main;Component/Configs/BrandConfig.xml", UriKind.RelativeOrAbsolute)).Stream);
            XElement target = new XElement("Config");
            // Only the child elements of each file are copied, so the app settings come before the
            // brand settings and both source root elements are dropped.
            target.Add(appConfig.Elements());
            target.Add(brandConfig.Elements());

            return target;
        }

        public override XElement GetNormConfig(int serviceState)
        {
            string xmlState = "";

            // A negative state leaves the suffix empty and loads the plain NormConfig.xml.
            if (serviceState >= 0)
            {
                // Zero maps to 1 and anything above 3 maps to 3, so 0 gives NormConfig1.xml and 5
                // gives NormConfig3.xml.
                int state = (serviceState == 0) ? 1 : (serviceState);
                state = state > 3 ? 3 : state;
                xmlState = state.ToString();
            }
            return XElement.Load(Application.GetResourceStream(new Uri("Configs/NormConfig" + xmlState + ".xml", UriKind.Relative)).Stream);
        }
    }
}
