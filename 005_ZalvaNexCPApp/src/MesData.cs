/*
 * Reads one message from an XML element. The element text becomes Content, the Time attribute is
 * parsed as a date, and a Link attribute that is not blank becomes a Uri.
 */
using System;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public class MesData
    {
        public void Load(XElement xml)
        {
            Content = xml.Value;

            var timeAttr = xml.Attribute("Time");
            // A Time attribute is required: a missing one leaves timeAttr null, and text that is
            // not a date makes Convert.ToDateTime throw.
            MesTime = Convert.ToDateTime(timeAttr.Value);

            var linkAttr = xml.Attribute("Link");
            // A missing or blank Link leaves Link null, and the window then collapses that
            // message's hyperlink.
            if (linkAttr != null && !string.IsNullOrWhiteSpace(linkAttr.Value))
            {
                Link = new Uri(linkAttr.Value);
            }
        }

        public DateTime MesTime { get; set; }

        public string Content { get; set; }
        public Uri Link { get; set; }
    }
}
