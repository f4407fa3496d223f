/*
 * Holds the settings for one plan: the pick count, cycle, last start term and a byte table.
 * DSPlan.GetDMSM turns that table into per-slot coefficients through GetTransformModulu. The table
 * is created lazily, with a size taken from the max count given to the constructor, or it is
 * replaced wholesale by LoadXml. ToXml writes the same attributes that LoadXml reads, and
 * DeepClone copies every setting along with the table.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public class PlanParameter : NotifyPropertyChangedBase
    {
        public const string XML_NODE_NAME = "PlanParameter";

        private string _name = "";

        private int _dmsmCount = 1;

        private int _planCycle = 3;

        /// <summary>
        /// Requested table size from the constructor. Modulus enforces a minimum of 10.
        /// </summary>
        private int _modulusCount;

        private byte[] _modulus;

        public bool HasInit { get; private set; }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if (this._name == value)
                {
                    return;
                }
                this._name = value;
                base.RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Allocates a zero-filled table on first read. For example, maxDMSMCount 8 gives 10
        /// entries and 32 gives 32. A table loaded from XML keeps whatever length it was given.
        /// </summary>
        public byte[] Modulus
        {
            get
            {
                if (this._modulus == null)
                {
                    this._modulus = new byte[Math.Max(this._modulusCount, 10)];
                }
                return this._modulus;
            }
        }

        public int DMSMCount
        {
            get
            {
                return this._dmsmCount;
            }
            set
            {
                if (this._dmsmCount == value)
                {
                    return;
                }
                this._dmsmCount = value;
                base.RaisePropertyChanged("DMSMCount");
            }
        }

        public int PlanCycle
        {
            get
            {
                return this._planCycle;
            }
            set
            {
                if (this._planCycle == value)
                {
                    return;
                }
                this._planCycle = value;
                base.RaisePropertyChanged("PlanCycle");
            }
        }

        public int LatestStartTerm { get; set; }

        public PlanParameter(int maxDMSMCount)
        {
            this._modulusCount = maxDMSMCount;
        }

        /// <summary>
        /// Reading Modulus here creates the default zero table, so a parameter that was never
        /// loaded still serializes a table.
        /// </summary>
        public XElement ToXml()
        {
            return new XElement("PlanParameter", new object[]
            {
                new XAttribute("Name", this.Name),
                new XAttribute("Modulus", (this.Modulus == null) ? ""
                                          : this.Modulus.ToSplitString(",")), 
                new XAttribute("DMSMCount", this.DMSMCount),
                new XAttribute("PlanCycle", this.PlanCycle),
                new XAttribute("LatestStartTerm", this.LatestStartTerm)
            });
        }

        public void LoadXml(XElement config)
        {
            if (config == null)
            {
                return;
            }
            XAttribute xattribute = config.Attribute("Name");
            if (xattribute != null)
            {
                this.Name = xattribute.Value;
            }
            xattribute = config.Attribute("Modulus");
            if (xattribute != null)
            {
                // Parses comma-separated bytes and skips empty entries. Convert.ToByte throws for
                // any entry that is non-numeric or outside 0..255.
                this._modulus = (from x in Enumerable.ToArray((from x in xattribute.Value.Split(new char[]
                    {
                        ','
                    }, StringSplitOptions.RemoveEmptyEntries)
                                                               select Convert.ToByte(x)))
                                 select x).ToArray<byte>();
            }
            xattribute = config.Attribute("DMSMCount");
            if (xattribute != null)
            {
                this.DMSMCount = Convert.ToInt32(xattribute.Value);
            }
            xattribute = config.Attribute("PlanCycle");
            if (xattribute != null)
            {
                this.PlanCycle = Convert.ToInt32(xattribute.Value);
            }
            xattribute = config.Attribute("LatestStartTerm");
            if (xattribute != null)
            {
                this.LatestStartTerm = Convert.ToInt32(xattribute.Value);
            }
            // Set after any non-null config, even one that carries none of these attributes.
            this.HasInit = true;
        }

        /// <summary>
        /// Uses half the table length, n. It takes b at index, b2 from the first half at b % n and
        /// b3 from the second half at b2 % n + n, then returns their product. Example: with length
        /// 10 (n 5) and Modulus[0] 7, b2 is Modulus[2]; if that is 3, b3 is Modulus[8]; if that is
        /// 4, the result is 84.
        /// </summary>
        public float GetTransformModulu(int index)
        {
            // The table needs at least 2 entries, because n of 0 makes the modulo operations
            // divide by zero.
            int num = this.Modulus.Length / 2;
            byte b = this.Modulus[index];
            byte b2 = this.Modulus[(int)(b % num)];
            byte b3 = this.Modulus[(int)(b2 % num + num)];
            // The bytes are promoted to int before multiplying. The maximum, 255^3 = 16581375, is
            // below 2^24, so the float result is exact.
            return (float)(b * b2 * b3);
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// The clone's table has the same length as the source table.
        /// </summary>
        public PlanParameter DeepClone()
        {
            PlanParameter planParameter = new PlanParameter(this._modulusCount);
            planParameter.Name = this.Name;
            planParameter.DMSMCount = this.DMSMCount;
            planParameter.PlanCycle = this.PlanCycle;
            planParameter.LatestStartTerm = this.LatestStartTerm;
            // Replaces the lazily sized default so the clone copies the source table exactly.
            // Reading this.Modulus may allocate the source's default table first.
            planParameter._modulus = new byte[this.Modulus.Length];
            for (int i = 0; i < this.Modulus.Length; i++)
            {
                planParameter.Modulus[i] = this.Modulus[i];
            }
            return planParameter;
        }
    }
}
