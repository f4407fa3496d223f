/*
 * Tests the expression engine. NumberFunctionHelper evaluates one expression over a set of linked
 * draws. MultNumberFunctionHelper expands named norms into the expressions that use them.
 * CreateFunction must reject malformed text with nested error messages. Each built-in function is
 * also evaluated on constants alone. Results are floats, and NaN marks a missing neighbour or an
 * undefined operation.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalvaNex.DataEngine;

namespace ZalvaNex.Tests.DataEngine
{
    public class NumberFunctionTests
    {
        /// <summary>
        /// N is shorthand for NaN, which offsets past the data and undefined operations such as
        /// division by zero return.
        /// </summary>
        const float N = float.NaN;

        static DataVariable[] Vars()
        {
            return new[] { new DataVariable("a"), new DataVariable("b") };
        }

        /// <summary>
        /// Draws (a,b) = (1,2), (3,4), (5,6), oldest first; each column linked to the draw before
        /// it, and a linked to b within a draw.
        /// </summary>
        static List<DataVector[]> Draws()
        {
            var rows = new List<DataVector[]>();
            DataVector[] prev = null;
            for (int i = 0; i < 3; i++)
            {
                // Row i holds (2i + 1, 2i + 2), giving (1,2), (3,4) and (5,6).
                var row = new[] { new DataVector { Value = 2 * i + 1 }, new DataVector { Value = 2 * i + 2 } };
                row[0].RightDataVector = row[1];
                row[1].LeftDataVector = row[0];
                // The first row has no previous row, so the prev check skips linking it.
                for (int j = 0; prev != null && j < 2; j++)
                {
                    row[j].PrevDataVector = prev[j];
                    prev[j].NextDataVector = row[j];
                }
                rows.Add(row);
                prev = row;
            }
            return rows;
        }

        static float Eval(string expression)
        {
            // No variables and no draws, so only constant expressions can be evaluated here.
            return NumberFunction.CreateFunction(expression, new DataVariable[0], null).GetData();
        }

        static void AssertAll((string Expression, float Expected)[] cases)
        {
            foreach (var c in cases)
                Assert.Equal(c, (c.Expression, Eval(c.Expression)));
        }

        [Fact]
        public void Helper_EvaluatesConstantsVariablesOffsetsAndNestedCalls()
        {
            var cases = new (string Expression, float[] Expected)[]
            {
                ("7", new[] { 7f, 7, 7 }),
                ("a", new[] { 1f, 3, 5 }),
                ("b[-1]", new[] { N, 2, 4 }),
                ("a[1]", new[] { 3f, 5, N }),
                ("a[1,0]", new[] { 2f, 4, 6 }),
                ("b[-1,-2]", new[] { N, N, 1 }),
                ("b[1,0]", new[] { N, N, N }),
                ("相减(相乘(b, 2), a[-1])", new[] { N, 7, 9 }),
                ("相减(a[1,0], a)", new[] { 1f, 1, 1 }),
            };
            foreach (var c in cases)
            {
                var helper = new NumberFunctionHelper(c.Expression, Vars(), Draws());
                Assert.Equal(c.Expression + ": " + string.Join(" ", c.Expected), c.Expression + ": " + string.Join(" ", helper.GetData()));
            }
        }

        [Fact]
        public void MultHelper_ExpandsNormsAndSharesSubExpressions()
        {
            // Norms may refer to other norms: 和尾 is built on 和值, and both are inlined.
            var norms = new Dictionary<string, string> { { "和值", "相加(a,b)" }, { "和尾", "取模(和值,10)" } };
            var helper = new MultNumberFunctionHelper(new[] { "和尾", "相减(和值, a[-1])", "和值" }, Vars(), Draws(), norms);

            // Expanded metadata inlines each norm, spaces out the tokens and writes every
            // reference as [column, draw], so a[-1] becomes a[0,-1].
            Assert.Equal(new[]
            {
                "取模( 相加( a[0,0] , b[0,0] ) , 10 )",
                "相减( 相加( a[0,0] , b[0,0] ) , a[0,-1] )",
                "相加( a[0,0] , b[0,0] )",
            }, helper.GetActualMetadatas());
            // Each result row is one draw and each column one expression; for the third draw, 11
            // mod 10 = 1, 11 − 3 = 8 and 11.
            Assert.Equal(new[] { "3 NaN 3", "7 6 7", "1 8 11" }, helper.GetData().Select(r => string.Join(" ", r)));
        }

        [Fact]
        public void CreateFunction_MalformedExpression_ThrowsWithErrorText()
        {
            var cases = new[]
            {
                ("相加(a,b", "错误元数据，缺少右括号 \")\" ：相加(a,b"),
                ("a[1", "错误元数据，缺少右中括号 \"]\" ：a[1"),
                ("c", "未知元数据：c"),
                ("求和(a,b)", "未知函数\"求和\"：求和(a,b)"),
                ("相加(1,取整(a,b))", "取整 参数错误\n    ----->\"取整\"函数的参数错误：取整(a,b)\n    ----->\"相加\"函数的参数错误：相加(1,取整(a,b))"),
            };
            foreach (var (expression, error) in cases)
            {
                var ex = Assert.Throws<DataEngineException>(() => NumberFunction.CreateFunction(expression, Vars(), null));
                Assert.Equal(error, ex.GetStackErrorInfo());
            }
        }

        [Fact]
        public void Arithmetic()
        {
            AssertAll(new[]
            {
                ("相加(1, 2.5, -4)", -0.5f),
                ("相减(10,3,2)", 5f),
                ("相乘(2,3,0.5)", 3f),
                ("相除(100,5,2)", 10f),
                ("相除(1,0)", N),
                ("取模(17,5)", 2f),
                ("取模(-7,3)", -1f),
                ("取模(5,0)", N),
                ("取整(2.7)", 2f),
                ("取整(-2.7)", -2f),
                ("舍入(2.5)", 3f),
                ("舍入(2.4)", 2f),
                ("绝对值(-3)", 3f),
                ("最大值(3,9,4)", 9f),
                ("最小值(3,9,4)", 3f),
            });
        }

        [Fact]
        public void LotteryMeasures()
        {
            AssertAll(new[]
            {
                ("不同数(3,5,3,7)", 3f),
                ("跨度(3,9,4)", 6f),
                ("质合(7)", 0f),
                ("质合(9)", 1f),
                ("合数(12)", 3f),
                ("合数(7)", 7f),
                ("连号(3,5,4,4)", 2f),
                ("连号(1,3)", 0f),
                ("顺子(1,2,3,5,6)", 3f),
                ("倒顺(5,4,3,1)", 2f),
                ("范围(5,1,5)", 1f),
                ("范围(6,1,5)", 0f),
            });
        }

        [Fact]
        public void LogicAndComparison()
        {
            AssertAll(new[]
            {
                ("并(1,2)", 1f), ("并(1,0)", 0f),
                ("或(0,3)", 1f), ("或(0,0)", 0f),
                ("不(0)", 1f), ("不(2)", 0f),
                ("等于(3,3,3)", 1f), ("等于(3,3,4)", 0f),
                ("不等于(3,4)", 1f), ("不等于(3,3)", 0f),
                ("大于(5,3,4)", 1f), ("大于(5,5)", 0f),
                ("大等于(5,5)", 1f), ("大等于(4,5)", 0f),
                ("小于(3,4)", 1f), ("小于(4,4)", 0f),
                ("小等于(4,4)", 1f), ("小等于(5,4)", 0f),
                ("在(3,1,2,3)", 1f), ("在(4,1,2,3)", 0f),
                ("不在(4,1,2,3)", 1f), ("不在(3,1,2,3)", 0f),
            });
        }
    }
}
