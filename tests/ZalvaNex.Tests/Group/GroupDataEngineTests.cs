/*
 * Drives the group data engine directly. Each test compiles an expression over fresh basic norm
 * variables and hands it to ExecGroup with a play type, a running flag and optional base data. It
 * then waits for the completion callback and reads the candidates as digit strings. The
 * arrangement comes from the shared current lottery info, so WithArrangement swaps it in and puts
 * the old one back in finally. The tests cover the four arrangements' candidate sets, base data
 * narrowing the candidates, a stopped run that never calls back, and a failing run that still
 * calls back empty while its completion throws on the caller's context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZalvaNex.CP.App;
using ZalvaNex.DataEngine;
using ZalvaNex.Tests.App;

namespace ZalvaNex.Tests.Group
{
    /// <summary>
    /// The engine reads the arrangement from CoreApp.Current.CurrentLotteryInfo, which these tests
    /// swap for a while, so they share the "App" collection.
    /// </summary>
    [Collection("App")]
    public class GroupDataEngineTests
    {
        private readonly LotteryNormManager _manager = AppFixture.Instance.NewNormManager();

        /// <summary>
        /// Looked up on every use; Single throws if no play type, or more than one, is named 后三.
        /// </summary>
        private LotteryPlayType HouSan { get { return _manager.PlayTypes.Single(x => x.TypeName == "后三"); } }

        /// <summary>
        /// Runs one group as GroupDataComponent.BeginGroup does; null when no callback comes.
        /// </summary>
        private List<string> Group(string expression, bool isRunning = true, List<List<byte>> basicData = null, LotteryPlayType playType = null)
        {
            DataVariable[] variables = _manager.NewBasicNormVariables();
            // Each variable gets an empty DataVector before the function is compiled over the set.
            foreach (var v in variables) v.Data = new DataVector();
            NumberFunction function = NumberFunction.CreateFunction(expression, variables, _manager.GetAllNormMetaData(), null);
            // The callback may come on another thread; the TaskCompletionSource carries its first
            // argument back, and the second argument is ignored.
            var done = new TaskCompletionSource<List<List<byte>>>();
            AppLinker.Current.GetGroupDataEngine().ExecGroup(function, variables, playType ?? HouSan, new BasicDataObject<bool> { Data = isRunning }, (r, more) => done.SetResult(r), basicData);
            // A stopped run is given only 500 ms because no callback is expected, while a running
            // one gets 30 seconds; null means the wait timed out.
            if (!done.Task.Wait(isRunning ? 30000 : 500)) return null;
            // The bytes of each candidate are concatenated, so [0,1,2] becomes "012".
            return done.Task.Result.Select(x => string.Concat(x)).ToList();
        }

        private void WithArrangement(LotteryArrangement arrangement, Action action)
        {
            LotteryInfo current = CoreApp.Current.CurrentLotteryInfo;
            // The new LotteryInfo copies every other field of the current one and changes only the
            // arrangement.
            CoreApp.Current.CurrentLotteryInfo = new LotteryInfo(current.ID, current.Name, current.NumberInfos, current.NumberGroups, arrangement, current.MinTermStringCount, current.NumberStringLen);
            try { action(); }
            finally { CoreApp.Current.CurrentLotteryInfo = current; }
        }

        [Fact]
        public void ExecGroupEnumeratesEachArrangementOfThePlayTypePositions()
        {
            // 后三 = 百位,十位,个位 over 0-9; 后三和值 3 by hand, and the sizes of the whole spaces.
            var cases = new (LotteryArrangement Arrangement, string[] SumThree, int All)[]
            {
                (LotteryArrangement.RepeatPermutation, new[] { "003", "012", "021", "030", "102", "111", "120", "201", "210", "300" }, 1000),
                (LotteryArrangement.DistrinctPermutation, new[] { "012", "021", "102", "120", "201", "210" }, 720),
                (LotteryArrangement.RepeatCombination, new[] { "003", "012", "111" }, 220),
                (LotteryArrangement.DistrinctCombination, new[] { "012" }, 120),
            };
            // Each case runs inside its own swap, so the original info is restored even when an
            // assertion in that case fails.
            foreach (var c in cases)
            {
                WithArrangement(c.Arrangement, () =>
                {
                    Assert.Equal(c.SumThree, Group("在(后三和值,3)"));
                    // 百位 is never below 0, so this expression accepts the whole candidate space.
                    List<string> all = Group("大等于(百位,0)");
                    // The arrangement is part of the tuple so a mismatch names the failing case;
                    // count equal to distinct count shows that no candidate appears twice.
                    Assert.Equal((c.Arrangement, c.All, c.All), (c.Arrangement, all.Count, all.Distinct().Count()));
                    Assert.All(all, x => Assert.True(x.Length == 3, c.Arrangement + ": " + x));
                });
            }
        }

        [Fact]
        public void BaseDataRestrictsTheCandidatesAndAStoppedRunReportsNothing()
        {
            // Each string becomes a list of digit bytes, for example "129" becomes [1,2,9].
            var daDi = new[] { "111", "012", "555", "300", "129" }.Select(x => x.Select(ch => (byte)(ch - '0')).ToList()).ToList();
            // Only base entries whose 后三和值 is 3 survive, in base order: 111, 012 and 300 add to 3,
            // while 555 and 129 do not.
            Assert.Equal(new[] { "111", "012", "300" }, Group("在(后三和值,3)", true, daDi));

            // With the running flag false no callback arrives, with or without base data, so Group
            // returns null after its short wait.
            Assert.Null(Group("在(后三和值,3)", false, daDi));
            Assert.Null(Group("在(后三和值,3)", false));
        }

        /// <summary>Stands in for the UI thread that started the run; it keeps what a completion throws.</summary>
        private sealed class ReportingContext : SynchronizationContext
        {
            /// <summary>
            /// TrySetResult keeps only the first exception and ignores any later ones.
            /// </summary>
            public readonly TaskCompletionSource<Exception> Error = new TaskCompletionSource<Exception>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Runs the posted callback on the thread pool and records what it throws instead
                // of letting it escape.
                ThreadPool.QueueUserWorkItem(_ => { try { d(state); } catch (Exception ex) { Error.TrySetResult(ex); } });
            }
        }

        [Fact]
        public void AFailingRunStillCallsBackAndReportsTheError()
        {
            var context = new ReportingContext();
            SynchronizationContext old = SynchronizationContext.Current;
            // Installed before Group runs, so the run it starts sees this as the caller's context;
            // the old context is put back in finally.
            SynchronizationContext.SetSynchronizationContext(context);
            // A play type with no positions makes the run fail, yet the callback still arrives,
            // carrying no candidates.
            try { Assert.Empty(Group("大等于(万位,0)", playType: new LotteryPlayType("空", new int[0]))); }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
            // The completion posted to the context threw there; Wait fails the test if nothing is
            // recorded within five seconds.
            Assert.True(context.Error.Task.Wait(5000));
        }
    }
}
