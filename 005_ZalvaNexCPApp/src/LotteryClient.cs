/*
 * Client that builds norms from the configuration for its service state plus the user's extended
 * norm file, and sizes its data source.
 */
using System;

namespace ZalvaNex.CP.App
{
    public class LotteryClient : CoreClient
    {
        public LotteryClient(int clientTimerTickInterval) : base(clientTimerTickInterval) { }

        protected override CoreNormManager CreateNormManager()
        {
            return new LotteryNormManager(AppLinker.Current.GetNormConfig(this.ServiceState).ToString(), base.UserFolderPath + "\\ExtendNormConfig.xml");
        }

        protected override LotteryDataSourceManager CreateDataSourceManager()
        {
            // The capacity is MaxDataCount converted to int.
            return new LotteryDataSourceManager(Convert.ToInt32(LotteryApp.CurApp.ExtendProperties.MaxDataCount));
        }
    }
}
