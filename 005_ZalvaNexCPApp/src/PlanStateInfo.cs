/*
 * Holds the run state of one plan parameter: correction, error and right counters, cycle and
 * remaining term counts, next data and a result, plus name and modulus text derived from
 * Parameter.
 */
using ZalvaNex.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace ZalvaNex.CP.App
{
    public class PlanStateInfo
    {
        private string _modulusString;
        public PlanParameter Parameter { get; set; }
        public string PlanParameterName
        {
            get
            {
                // Returns null while no Parameter is set.
                if (Parameter != null)
                    return Parameter.Name;
                else
                    return null;
            }
        }
        public double Correction { get; set; }
        public int MaxError { get; set; }
        public int CurError { get; set; }
        public int MaxRight { get; set; }
        public int CurRight { get; set; }
        public int ClycleCount { get; set; }
        public int RemainTermCount { get; set; }

        public string ModulusString
        {
            get
            {
                // Computed on first read and cached, so later changes to Parameter don't refresh
                // it; Parameter must be set before the first read.
                if (_modulusString == null)
                {
                    _modulusString = Parameter.GetModulusString();
                }
                return _modulusString;
            }
        }

        public string NextData { get; set; }
        public DMSMResult DMSMResultData { get; set; }
    }

}
