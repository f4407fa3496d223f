/*
 * Parses formula text into a tree of NumberFunction objects and defines the evaluation contract
 * each node follows. The static constructor fills a registry of prototype instances keyed by Name.
 * CreateFunction trims the text and tries four readings in turn: a float constant, a variable
 * reference, a norm substitution and finally a registered function call, recursing into each
 * argument. Every parsed node gets a canonical Metadata string, and a dictionary keyed by that
 * string, shared across the whole parse, lets a repeated subexpression reuse the first instance
 * through a NumberMapFunction wrapper. At run time GetData computes and stores a value, and
 * ResetData clears it back to NaN.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZalvaNex.DataEngine
{
    /// <summary>
    /// 数字函数
    /// </summary>
    public abstract class NumberFunction
    {
        /// <summary>
        /// Canonical text of the parsed expression, set only by the parser; for example "x" becomes
        /// "x[0,0]" and "max(x , 2)" becomes "max( x[0,0] , 2 )".
        /// </summary>
        public string Metadata { get; private set; }
        /// <summary>
        /// NaN means no value yet; otherwise it holds the last result of GetData until ResetData is
        /// called.
        /// </summary>
        private float _data = float.NaN;
        /// <summary>
        /// Reads the stored result without computing anything, so before the first GetData or after
        /// ResetData it returns NaN.
        /// </summary>
        public float Data
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Calls ComputeData even when a value is already stored, then keeps the result so Data
        /// returns it afterwards.
        /// </summary>
        public float GetData()
        {
            _data = ComputeData();
            return _data;
        }

        /// <summary>
        /// Clears the stored value first, then lets the subclass clear its own state through
        /// InnerResteData.
        /// </summary>
        public void ResetData()
        {
            _data = float.NaN;
            InnerResteData();
        }

        public abstract string Name
        {
            get;
        }

        public override string ToString()
        {
            return Name;
        }
        protected abstract float ComputeData();

        /// <summary>
        /// Called on a registered prototype to build a new node of the same kind over the parsed
        /// arguments; the parser uses the prototype only as this factory.
        /// </summary>
        protected abstract NumberFunction NewInstance(NumberFunction[] args);

        protected abstract void InnerResteData();
        /// <summary>
        /// One prototype instance per function name, used by the parser to resolve the text before
        /// "(" and to create new nodes.
        /// </summary>
        private static Dictionary<string, NumberFunction> _functions;



        /// <summary>
        /// 获取DataEngine拥有的所有函数的实例，一般是用来构建函数表的。
        /// </summary>
        /// <returns>被允许定义函数的列表</returns>
        public static List<NumberFunction> GetFunctions()
        {
            // Returns a new list, so changing it leaves the registry as it is; the elements
            // themselves are the shared prototypes.
            return new List<NumberFunction>(_functions.Values);
        }

        static NumberFunction()
        {
            _functions = new Dictionary<string, NumberFunction>();

            RegisterFunction(new NumberAdditionFunction());
            RegisterFunction(new NumberSubtractionFunction());
            RegisterFunction(new NumberMultiplicationFunction());
            RegisterFunction(new NumberDivisionFunction());

            RegisterFunction(new NumberModularFunction());

            RegisterFunction(new NumberIntFunction());
            RegisterFunction(new NumberRoundFunction());
            RegisterFunction(new NumberAbsFunction());

            RegisterFunction(new NumberMaxFunction());
            RegisterFunction(new NumberMinFunction());

            RegisterFunction(new NumberNoRepeateCountFunction());
            RegisterFunction(new NumberSpanFunction());
            RegisterFunction(new NumberZhiHeFunction());
            RegisterFunction(new NumberHSFunction());
            RegisterFunction(new NumberLianhaoFunction());
            RegisterFunction(new NumberShunziFunction());
            RegisterFunction(new NumberDaoshunFunction());
            RegisterFunction(new NumberDuringFunction());

            RegisterFunction(new NumberAndFunction());
            RegisterFunction(new NumberEqualFunction());
            RegisterFunction(new NumberGreaterEqualFunction());
            RegisterFunction(new NumberGreaterFunction());
            RegisterFunction(new NumberInFunction());
            RegisterFunction(new NumberLessEqualFunction());
            RegisterFunction(new NumberLessFunction());
            RegisterFunction(new NumberNotEqualFunction());
            RegisterFunction(new NumberNotFunction());
            RegisterFunction(new NumberNotInFunction());
            RegisterFunction(new NumberOrFunction());
        }


        /// <summary>
        /// Dictionary.Add throws ArgumentException if another function already uses this Name, so a
        /// registered name cannot be replaced.
        /// </summary>
        public static void RegisterFunction(NumberFunction function)
        {
            _functions.Add(function.Name, function);
        }


        /// <summary>
        /// 解析并创建函数实例
        /// </summary>
        /// <param name="metadata">函数的表达式</param>
        /// <param name="variables">传入的变量列表</param>
        /// <param name="existingNorms">已有的归一化语句，如果为null则没有归一化处理</param>
        /// <param name="existingFunctions">已创建的符合语句，如果为null则会新建列表</param>
        /// <returns>新创建的函数实例</returns>
        public static NumberFunction CreateFunction(string metadata, DataVariable[] variables, Dictionary<string, string> existingNorms, Dictionary<string, NumberFunction> existingFunctions = null)
        {
            // Variable names must be unique, since a duplicate makes Dictionary.Add throw before
            // any parsing starts.
            Dictionary<string, DataVariable> hashVariables = new Dictionary<string, DataVariable>(variables.Length);
            foreach (DataVariable variable in variables)
            {
                hashVariables.Add(variable.Name, variable);
            }

            //公式解释器
            return CreateFunction(metadata, hashVariables, existingNorms, existingFunctions);
        }

        private static NumberFunction CreateFunction(string metadata, Dictionary<string, DataVariable> variables, Dictionary<string, string> existingNorms, Dictionary<string, NumberFunction> existingFunctions = null)
        {
            // A null cache starts a fresh one for this top-level call, and the same dictionary is
            // then passed to every recursive call so sharing works across the whole expression.
            if (existingFunctions == null) existingFunctions = new Dictionary<string, NumberFunction>();
            NumberFunction function = null;
            // Trimming here is what lets ParseParameters hand over argument pieces that still
            // carry surrounding spaces.
            metadata = metadata.Trim();
            // Order matters: numeric text is taken as a constant before any variable or norm with
            // the same spelling is checked, and norms are looked up only after the variable step
            // returns null.
            function = TryGetNumberConstFunction(metadata);
            if (function != null) return function;

            function = TryGetNumberVariableFunction(metadata, variables, existingFunctions);
            if (function != null) return function;

            function = TryGetNormVariableFunction(metadata, variables, existingNorms, existingFunctions);
            if (function != null) return function;

            function = TryGetCommonNumberFunction(metadata, variables, existingNorms, existingFunctions);
            return function;
        }

        private static NumberFunction TryGetNumberConstFunction(string metadata)
        {
            float d;
            if (float.TryParse(metadata, out d))
            {
                NumberFunction constFunction = new NumberConstFunction(d);
                // Metadata comes from the parsed value, so "2.50" and "2.5" both give "2.5" and
                // therefore build the same cache key in the enclosing call.
                constFunction.Metadata = d.ToString();
                return constFunction;
            }
            return null;
        }

        private static NumberFunction TryGetNumberVariableFunction(string metadata, Dictionary<string, DataVariable> variables, Dictionary<string, NumberFunction> existingFunctions)
        {
            NumberFunction function = null;

            // Three forms are accepted: "x" maps to "x[0,0]", "x[3]" to "x[0,3]" (a single number
            // is the second index), and "x[1,2]" stays as it is.
            int indexOfLeftBrackets = metadata.IndexOf("[");
            if (indexOfLeftBrackets == -1)
            {
                if (variables.ContainsKey(metadata))
                {
                    string m = metadata + "[0,0]";
                    // A bare name uses the same key as its explicit [0,0] form, so "x" and
                    // "x[0,0]" share one node.
                    if (existingFunctions.ContainsKey(m))
                    {
                        NumberFunction cachedFunction = existingFunctions[m];
                        function = new NumberMapFunction(cachedFunction);
                    }
                    else
                    {
                        function = new NumberVariableFunction(variables[metadata], 0, 0);
                        existingFunctions.Add(m, function);
                    }
                    function.Metadata = m;
                    return function;
                }
            }
            else
            {
                int indexOfRightBrackets = metadata.IndexOf("]");
                if (indexOfRightBrackets == -1)
                {
                    throw new DataEngineException("错误元数据，缺少右中括号 \"]\" ：" + metadata);
                }
                // A "]" that is not the last character, as in "max(x[1])", means the text is
                // something else, so returning null hands it to the later steps.
                if (indexOfRightBrackets != metadata.Length - 1)
                {
                    return null;
                }

                int affairIndex, chooseIndex;
                int indexOfComma = metadata.IndexOf(",");
                if (indexOfComma == -1)
                {
                    affairIndex = 0;
                    // With no comma, treating "[" as the comma position makes the next substring
                    // cover everything inside the brackets.
                    indexOfComma = indexOfLeftBrackets;
                }
                else
                {
                    if (!int.TryParse(metadata.Substring(indexOfLeftBrackets + 1, indexOfComma - indexOfLeftBrackets - 1), out affairIndex))
                    {
                        return null;
                    }
                }

                // Indices that do not parse return null instead of throwing, leaving the text to
                // the norm and function steps.
                if (!int.TryParse(metadata.Substring(indexOfComma + 1, indexOfRightBrackets - indexOfComma - 1), out chooseIndex))
                {
                    return null;
                }
                string varName = metadata.Substring(0, indexOfLeftBrackets);
                if (variables.ContainsKey(varName))
                {
                    string m = new StringBuilder().Append(varName).Append("[").Append(affairIndex).Append(",").Append(chooseIndex).Append("]").ToString();
                    if (existingFunctions.ContainsKey(m))
                    {
                        NumberFunction cachedFunction = existingFunctions[m];
                        function = new NumberMapFunction(cachedFunction);
                    }
                    else
                    {
                        function = new NumberVariableFunction(variables[varName], affairIndex, chooseIndex);
                        existingFunctions.Add(m, function);
                    }
                    function.Metadata = m;
                    return function;
                }
            }
            // Also reached when the name before "[" is not a known variable.
            return null;
        }


        private static NumberFunction TryGetNormVariableFunction(string metadata, Dictionary<string, DataVariable> variables, Dictionary<string, string> existingNorms, Dictionary<string, NumberFunction> existingFunctions)
        {
            if (existingNorms == null) return null;

            // A matching key is replaced by its value, which is parsed in full with the same
            // caches, so the resulting Metadata is that of the expanded text rather than the norm
            // name.
            foreach (KeyValuePair<string, string> item in existingNorms)
            {
                if (item.Key == metadata)
                    return CreateFunction(item.Value, variables, existingNorms, existingFunctions);
            }
            return null;
        }

        private static NumberFunction TryGetCommonNumberFunction(string metadata, Dictionary<string, DataVariable> variables, Dictionary<string, string> existingNorms, Dictionary<string, NumberFunction> existingFunctions)
        {
            // By this point the text must look like name(...); any other text is reported as
            // unknown metadata.
            int indexOfLeftParenthese = metadata.IndexOf("(");
            if (indexOfLeftParenthese == -1)
            {
                throw new DataEngineException("未知元数据：" + metadata);
            }
            if (!metadata.EndsWith(")"))
            {
                throw new DataEngineException("错误元数据，缺少右括号 \")\" ：" + metadata);
            }

            // The name is everything before the first "(" and the arguments are everything between
            // it and the final ")", so nested parentheses stay inside the argument text.
            string funcStr = metadata.Substring(0, indexOfLeftParenthese);
            if (!_functions.ContainsKey(funcStr))
            {
                throw new DataEngineException("未知函数\"" + funcStr + "\"：" + metadata);
            }
            string parameterMetadata = metadata.Substring(indexOfLeftParenthese + 1, metadata.Length - indexOfLeftParenthese - 2).Trim();
            try
            {
                string[] parameterStr = ParseParameters(parameterMetadata);
                NumberFunction[] paramArgs = new NumberFunction[parameterStr.Length];
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < parameterStr.Length; i++)
                {
                    paramArgs[i] = CreateFunction(parameterStr[i], variables, existingNorms, existingFunctions);
                    sb.Append(paramArgs[i].Metadata);
                    sb.Append(" , ");
                }
                // Each argument appends " , ", so the last three characters are that separator;
                // for arguments x and 2 the key becomes "max( x[0,0] , 2 )".
                if(sb.Length != 0)
                    sb.Remove(sb.Length - 3, 3);//去掉末尾的逗号
                string m = funcStr + "( " + sb.ToString() + " )";
                NumberFunction function = null;
                // The key is built from the arguments' canonical Metadata, so different spellings
                // of the same call reuse the first node, wrapped in a new NumberMapFunction.
                if (existingFunctions.ContainsKey(m))
                {
                    NumberFunction cachedFunction = existingFunctions[m];
                    function = new NumberMapFunction(cachedFunction);
                }
                else
                {
                    // Arguments are parsed before this check, so when a cached node is reused the
                    // newly parsed paramArgs are not passed to it.
                    function = _functions[funcStr].NewInstance(paramArgs);
                    existingFunctions.Add(m, function);
                }
                function.Metadata = m;
                return function;
            }
            catch (DataEngineException ex)
            {
                // Each enclosing call level adds its own context while the exception unwinds, so a
                // nested error carries the path from the inner failure out to the top expression.
                ex.PushErrorInfo("\"" + funcStr + "\"函数的参数错误：" + metadata);
                throw ex;
            }
        }

        /// <summary>
        /// Splits at commas that are not inside () or [] by tracking nesting depth; for
        /// "a,max(b,c)" it returns "a" and "max(b,c)".
        /// </summary>
        private static string[] ParseParameters(string ParameterString)
        {
            ParameterString = ParameterString.Trim();
            int parentheseCount = 0;
            int startIndex = 0;
            int i = -1;
            int sigleCount = 0;
            List<string> parameters = new List<string>();
            foreach (char c in ParameterString)
            {
                i++;
                // sigleCount counts characters since the last split, including the current one, so
                // at a comma the length sigleCount - 1 leaves the comma out.
                sigleCount++;
                if (c == '(' || c == '[') parentheseCount++;
                else if (c == ')' || c == ']') parentheseCount--;
                else if (c == ',')
                {
                    if (parentheseCount == 0)
                    {
                        parameters.Add(ParameterString.Substring(startIndex, sigleCount - 1));
                        sigleCount = 0;
                        startIndex = i + 1;
                    }
                }
                // The last character closes the final piece; a trailing comma therefore yields an
                // extra empty string, so "a," gives "a" and "".
                if (i == ParameterString.Length - 1)
                {
                    parameters.Add(ParameterString.Substring(startIndex, sigleCount));
                    sigleCount = 0;
                    startIndex = 0;
                }
            }
            // Only empty input reaches this point with no pieces, so "f()" is parsed as one empty
            // argument.
            if (parameters.Count == 0)
                parameters.Add(ParameterString);
            return parameters.ToArray();
        }

    }

}
