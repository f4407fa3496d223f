/*
 * Norm manager that passes norm XML and the extension path straight to CoreNormManager.
 */
namespace ZalvaNex.CP.App
{
    public class LotteryNormManager : CoreNormManager
    {
        public LotteryNormManager(string normXml, string clientExtendNormXmlPath)
            : base(normXml, clientExtendNormXmlPath)
        {
        }
    }
}
