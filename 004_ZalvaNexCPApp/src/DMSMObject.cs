/*
 * Carries one generated pick: PresentString is the display text and the ToString result,
 * QunFaString is a second text form, and ActualValue holds the raw pick data.
 */
using System;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    public class DMSMObject
    {
        /// <summary>
        /// 表示式
        /// </summary>
        public string PresentString { get; set; }

        public string QunFaString { get; set; }

        public Object ActualValue { get; set; }

        public override string ToString()
        {
            return PresentString;
        }
    }
}
