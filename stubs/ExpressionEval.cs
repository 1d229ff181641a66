// 替身（stand-in）：表达式求值库 ExpressionEvaluation 的替身，算术交给 System.Data.DataTable.Compute。
using System.Data;

namespace ExpressionEvaluation
{
    public class ExpressionEval
    {
        public ExpressionEval(bool caseSensitive) { }

        /// <summary>表达式，以“$”结束</summary>
        public string Expression;
        public object Result;

        public void Evaluate()
        {
            Result = new DataTable().Compute(Expression.TrimEnd().TrimEnd('$'), "");
        }
    }
}
