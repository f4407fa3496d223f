/*
 * Exercises LotteryDataSourceManager in two ways. First, draws imported from pipe-separated text
 * are exported in every separator and time combination and re-imported into a fresh manager, which
 * must get the same terms, numbers and times back. Second, a capped manager is driven through add,
 * edit and delete, and each step must keep terms unique and ordered, with each draw and each
 * number position linked to its neighbours. Both tests create the fixture's app first and run
 * their work through AppFixture.RunForeground.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalvaNex.CP.App;
using ZalvaNex.Tests.App;

namespace ZalvaNex.Tests.Data
{
    public class DataManagerTests
    {
        /// <summary>
        /// Builds a draw with one data slot per number, filled in order, with a fixed date; the
        /// term is the only part the manager's identity checks use here.
        /// </summary>
        private static LotteryData NewDraw(int term, params float[] numbers)
        {
            var data = new LotteryData(numbers.Length, null) { Term = term, TermDate = new DateTime(2024, 3, 1) };
            for (int i = 0; i < numbers.Length; i++) data.Data[i].Value = numbers[i];
            return data;
        }

        [Fact]
        public void ExportThenImportKeepsDrawsInEachFormat()
        {
            Assert.NotNull(AppFixture.Instance.App);
            var source = new LotteryDataSourceManager();
            var formats = new List<(string, string, bool)>();
            // Builds 10 formats: a tab first separator pairs with a comma, a space or nothing (3 ×
            // 2 time flags), while a space first separator skips the space as second separator (2
            // × 2).
            foreach (string split1 in new[] { "\t", " " })
                foreach (string split2 in split1 == " " ? new[] { ",", "" } : new[] { ",", " ", "" })
                    foreach (bool time in new[] { true, false })
                        formats.Add((split1, split2, time));
            AppFixture.RunForeground(() =>
            {
                // Seeds four draws, terms 240301001 to 240301004, stamped 09:00 to 09:03, with the
                // numbers from StartChainTests.Draw(i).
                source.ImportData(string.Concat(Enumerable.Range(0, 4).Select(i => (240301001 + i) + "|" + string.Join(" ", StartChainTests.Draw(i)) + "|2024-03-01 09:0" + i + ":00\n")), new[] { "|" }, new[] { " " }, false);
                foreach (var (split1, split2, time) in formats)
                {
                    string text = source.ExportData(split1, split2, time);
                    var target = new LotteryDataSourceManager();
                    target.ImportData(text, split1, split2, false);
                    string format = "[" + split1 + "][" + split2 + "]" + time;
                    Assert.True(source.DataSource.Select(x => x.Term).SequenceEqual(target.DataSource.Select(x => x.Term)), format);
                    Assert.True(Enumerable.Range(0, 4).All(i => StartChainTests.Draw(i).SequenceEqual(target.DataSource[i].Data.Select(x => (int)x.Value))), format);
                    // Only an export with time brings the fourth draw's 09:03 back; without it
                    // TermDate stays default(DateTime).
                    Assert.Equal(time ? new DateTime(2024, 3, 1, 9, 3, 0) : default(DateTime), target.DataSource[3].TermDate);
                }
            });
            // Pins the exact text: CRLF line ends, and an empty second separator runs the digits
            // together, so Draw(0) appears as 31415.
            Assert.StartsWith("240301001\t31415\r\n240301002\t92653\r\n", source.ExportData("\t", "", false));
            Assert.StartsWith("240301001 3,1,4,1,5 2024-03-01 09:00:00\r\n", source.ExportData(" ", ",", true));
        }

        [Fact]
        public void AddEditDeleteKeepTermsUniqueAndLinked()
        {
            Assert.NotNull(AppFixture.Instance.App);
            // The 4 caps the list: once four draws are held, adding another drops the oldest, as
            // the term-40 step shows.
            var manager = new LotteryDataSourceManager(4);
            AppFixture.RunForeground(() =>
            {
                // Three two-number draws, terms 10, 20 and 30, are the starting state.
                manager.ImportData("10\t1,1\t2024-03-01\n20\t2,2\t2024-03-02\n30\t3,3\t2024-03-03\n", "\t", ",", false);

                // D7 add: a term already present is refused; a new one goes between its neighbours.
                var duplicate = manager.NewData(NewDraw(20, 9, 9));
                Assert.Equal((-1, "同一期数据不能重复添加！"), (duplicate.Result, duplicate.Remarks));
                Assert.Equal(1, manager.NewData(NewDraw(25, 5, 5)).Result);
                // This is the manager's live list, so later assertions see each change without
                // reading DataSource again.
                List<LotteryData> list = manager.DataSource;
                Assert.Equal(new[] { 10, 20, 25, 30 }, list.Select(x => x.Term));
                Assert.Equal(2, list[1].Data[0].Value);
                // The inserted term 25 is linked both ways at draw level and per number position,
                // not just placed in the list.
                Assert.Same(list[1], list[2].PrevData);
                Assert.Same(list[3], list[2].NextData);
                Assert.Same(list[2].Data[1], list[3].Data[1].PrevDataVector);

                // Past the cap the oldest draw goes and the new head links to nothing before it.
                manager.NewData(NewDraw(40, 4, 4));
                Assert.Equal(new[] { 20, 25, 30, 40 }, list.Select(x => x.Term));
                Assert.Equal(40, manager.LatestDataTerm);
                Assert.Null(list[0].PrevData);
                Assert.Null(list[0].Data[0].PrevDataVector);

                // D7 edit changes the numbers in place; D3 delete joins the neighbours.
                LotteryData draw25 = list[1];
                Assert.Equal(1, manager.EditData(NewDraw(25, 6, 7)).Result);
                // Editing a term that is not present fails with -1 and changes nothing.
                Assert.Equal(-1, manager.EditData(NewDraw(99, 6, 7)).Result);
                // An edit keeps the same LotteryData object and rewrites its values in place, so
                // references held elsewhere stay valid.
                Assert.Same(draw25, list[1]);
                Assert.Equal(new float[] { 6, 7 }, draw25.Data.Select(x => x.Value));
                Assert.Same(list[0], draw25.PrevData);
                Assert.Equal(-1, manager.DeleteData(99).Result);
                Assert.Equal(1, manager.DeleteData(25).Result);
                Assert.Same(list[0], list[1].PrevData);
                Assert.Same(list[1].Data[0], list[0].Data[0].NextDataVector);
                // The list overload removes several terms in one call; the lone survivor, 30, is
                // then left with no neighbours and becomes the latest term.
                Assert.Equal(1, manager.DeleteData(new List<int> { 20, 40 }).Result);
                Assert.Equal(new[] { 30 }, list.Select(x => x.Term));
                Assert.Null(list[0].PrevData);
                Assert.Null(list[0].NextData);
                Assert.Equal(30, manager.LatestDataTerm);
            });
        }
    }
}
