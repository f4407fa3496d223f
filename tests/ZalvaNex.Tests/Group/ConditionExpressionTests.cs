/*
 * Checks how a LotteryDataCondition turns its Value text into an expression over a norm. Single
 * values gather into one 在 call, each a-b range becomes a 并 of 大等于 and 小等于, several parts join
 * under 或, and Exclude wraps the whole in 不. The Include expression is then compiled by
 * NumberFunction.CreateFunction and run over rows. Empty or malformed input yields a null
 * expression with an error text.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalvaNex.CP.App;
using ZalvaNex.DataEngine;
using ZalvaNex.Tests.App;

namespace ZalvaNex.Tests.Group
{
    public class ConditionExpressionTests
    {
        [Fact]
        public void NormConditionBuildsInOrRangeTextThatFiltersTheNorm()
        {
            LotteryNormManager manager = AppFixture.Instance.NewNormManager();
            var condition = new LotteryDataCondition(manager.GetNorm("后三和值")) { Value = "1,3-5" };
            string e = manager.GetNorm("后三和值").Expression;
            // Ranges come first in the output and single values after, so "1,3-5" gives the 3-5
            // range and then 在 for 1.
            Assert.Equal("或(并(大等于(" + e + ",3),小等于(" + e + ",5)),在(" + e + ",1))", condition.Expression);

            condition.ExpressionType = ConditionType.Exclude;
            condition.Value = "2,7";
            Assert.Equal("不(在(" + e + ",2,7))", condition.Expression);
            condition.Value = "3-4";
            Assert.Equal("不(并(大等于(" + e + ",3),小等于(" + e + ",4)))", condition.Expression);
            condition.Value = "-2,-3--1";
            // A leading minus is a sign, not a range dash: "-3--1" splits into the range -3 to -1,
            // and "-2" stays a single value.
            Assert.Equal("不(或(并(大等于(" + e + ",-3),小等于(" + e + ",-1)),在(" + e + ",-2)))", condition.Expression);

            // Evaluated over 后三 rows with sums 0..6, the exclusion keeps all but 3 and 4.
            condition.ExpressionType = ConditionType.Include;
            condition.Value = "1,3-5";
            DataVariable[] variables = manager.NewBasicNormVariables();
            NumberFunction function = NumberFunction.CreateFunction(condition.Expression, variables, manager.GetAllNormMetaData(), null);
            var kept = new List<int>();
            for (int sum = 0; sum <= 6; sum++)
            {
                // The sum goes into the third basic variable and every other variable is zero, so
                // the rows differ only there.
                float[] row = { 0, 0, sum, 0, 0 };
                for (int i = 0; i < variables.Length; i++) variables[i].Data = new DataVector { Value = row[i] };
                if (function.GetData() == 1) kept.Add(sum);
                // Clears the function's evaluated state before the next row's variables are set.
                function.ResetData();
            }
            Assert.Equal(new[] { 1, 3, 4, 5 }, kept);

            condition.Value = "";
            Assert.Null(condition.Expression);
            Assert.Equal("输入不能为空，请修正！", condition.Error);
            condition.Value = "1,x";
            Assert.Null(condition.Expression);
            Assert.Equal("输入格式错误，请修正！", condition.Error);
            // While the value is invalid, ToXml gives null as well.
            Assert.Null(condition.ToXml());
        }
    }
}
