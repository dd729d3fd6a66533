/*
 * Evaluates a reverse-Polish expression string and returns the value left on top of the stack.
 * Parse splits the string into tokens and hands them to the recursive evalrpn, which runs one
 * operator per token against dblStack and handles if{ … } els{ … } blocks by skipping tokens.
 * Registers keep their values across Parse calls; the stack and assignment list are rebuilt on
 * each call. Any exception, such as popping an empty stack, is swallowed: the expression is logged
 * in errStrs and 0 is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace ArduinoToMelbetraAAOBridge
{
    /// <summary>
    /// One value popped by a token that starts with "(&gt;", kept together with that token's full
    /// text.
    /// </summary>
    public class RPNAssignment
    {
        public string varEvtId;
        public double value;
        public RPNAssignment(string varEvtId, double value)
        {
            this.varEvtId = varEvtId;
            this.value = value;
        }
    }

    public class RPNParser
    {
        /// <summary>
        /// Tokens are split only on spaces and tabs, so operands and operators must be separated by
        /// whitespace.
        /// </summary>
        private char[] sp = new char[] { ' ', '\t' };
        /// <summary>
        /// Unknown tokens, each kept once; they leave the stack unchanged.
        /// </summary>
        private List<string> errorOps = new List<string>();
        /// <summary>
        /// Expressions whose evaluation threw, each kept once.
        /// </summary>
        private List<string> errStrs = new List<string>();
        /// <summary>
        /// Filled by sN and read by lN, with N from 0 to 49. The array is not cleared between Parse
        /// calls, so stored values carry over.
        /// </summary>
        private double[] registers = new double[50];
        private Stack<double> dblStack;
        private List<RPNAssignment> assiList;

        // Angle conversion factors
        private const double degToRadFactor = Math.PI / 180.0;
        private const double radToDegFactor = 180.0 / Math.PI;

        // Precalculated mathematical constants
        private const double twoPi = 2 * Math.PI;

        public double Parse(string rpnString)
        {
            double result = 0;
            string exprs = rpnString ?? "";

            try
            {
                // Padding braces makes "}" its own token even when written as "x}". The "if{" and
                // "els{" tokens keep their brace and stay whole.
                exprs = exprs.Replace("{", "{ ");
                exprs = exprs.Replace("}", " }");
                string[] tokens = exprs.Split(sp, StringSplitOptions.RemoveEmptyEntries);
                // Stack<T> pushes items in enumeration order, so the array is reversed first; that
                // way the first token of the string is on top.
                Array.Reverse(tokens);
                Stack<string> tks = new Stack<string>(tokens);
                dblStack = new Stack<double>();
                assiList = new List<RPNAssignment>();
                evalrpn(tks);
                // Only the top value is returned; anything left beneath it is discarded.
                result = dblStack.Pop();
            }
            catch (Exception)
            {
                // Reached for an empty stack, a bad register name or index, or a Convert overflow.
                // The result stays 0.
                if(!errStrs.Contains(rpnString)) errStrs.Add(rpnString);
            }
            return result;
        }

        /// <summary>
        /// Runs one token, then calls itself for the next. A "}" token returns from the current
        /// level, which ends the body of an if{ or els{ block.
        /// </summary>
        private void evalrpn(Stack<string> tks)
        {
            if (tks.Count == 0) return;
            // Commas become dots, so "1,5" is read as 1.5 under the invariant culture.
            string op = tks.Pop().Replace(',', '.');
            if (op == "}") return;
            double newVal;
            // Numbers are tried before any operator. The chain order matters: sin, sqr and sqrt
            // must match before the s-prefix store, and lg, ln and log before the l-prefix load.
            // Any other token starting with s or l, two or more characters long, goes to
            // Int32.Parse and throws if the rest is not an integer.
            if (Double.TryParse(op, NumberStyles.Float, CultureInfo.InvariantCulture, out newVal))
                dblStack.Push(newVal);
            else if (op == "+") AddStack();
            else if (op == "-") SubStack();
            else if (op == "/") DivStack();
            else if (op == "*") MultStack();
            else if (op == "mod" || op == "%") ModuloStack();
            else if (op == "++") IncStack();
            else if (op == "--") DecStack();
            else if (op == "==") EqualStack();
            else if (op == "!=") NotEqualStack();
            else if (op == ">=") GTEqualStack();
            else if (op == "<=") LTEqualStack();
            else if (op == ">") GreaterStack();
            else if (op == "<") LesserStack();
            else if (op == "&") BitAndStack();
            else if (op == "|") BitOrStack();
            else if (op == "^") BitXOrStack();
            else if (op == "~") BitNotStack();
            else if (op == ">>") ShiftRightStack();
            else if (op == "<<") ShiftLeftStack();
            else if (op == "and" || op == "&&") AndStack();
            else if (op == "or" || op == "||") OrStack();
            else if (op == "not" || op == "!") NotStack();
            else if (op == "int") FloorStack();
            else if (op == "flr") FloorStack();
            else if (op == "rng") RangeStack();
            else if (op == "cos") CosStack();
            else if (op == "lg") Log10Stack();
            else if (op == "sin") SinStack();
            else if (op == "acos") AcosStack();
            else if (op == "ctg") CotanStack();
            else if (op == "ln") LogNatStack();
            else if (op == "sqr") SqrStack();
            else if (op == "asin") AsinStack();
            else if (op == "eps") EpsStack();
            else if (op == "log") LogStack();
            else if (op == "sqrt") SqrtStack();
            else if (op == "atg2") Atan2Stack();
            else if (op == "exp") ExpStack();
            else if (op == "tg") TangentStack();
            else if (op == "atg") ArcTangentStack();
            else if (op == "ceil") CeilStack();
            else if (op == "pow") PowStack();
            else if (op == "div") IntDivStack();
            else if (op == "max") MaxStack();
            else if (op == "min") MinStack();
            else if (op == "near") NearStack();
            else if (op == "dnor" || op == "d360" || op == "rDeg") DNorStack();
            else if (op == "ddiff") HeadingDiffStack();
            else if (op == "rddg") RddgStack();
            else if (op == "dgrd") DgrdStack();
            else if (op == "rnor") RnorStack();
            else if (op == "d") DuplicateStack();
            else if (op == "pi") dblStack.Push(Math.PI);
            else if (op == "/+/" || op == "abs") PositiveStack();
            else if (op == "/-/" || op == "neg") NegateStack();
            else if (op.StartsWith("s") && op.Length >= 2) StoreRegister(op);
            else if (op.StartsWith("l") && op.Length >= 2) LoadRegister(op);
            else if (op.StartsWith("(>")) VarAssign(op);
            else if (op == "if{")
            {
                // Any non-zero condition, including a negative one, runs the block.
                double condVal = dblStack.Pop();
                if (condVal == 0)
                {
                    // A false condition skips tokens up to the first "}". Braces nested inside the
                    // skipped block are not counted.
                    string token = tks.Pop();
                    while (token != "}")
                    {
                        token = tks.Pop();
                    }

                    // An else block right after a skipped if is evaluated. If no tokens are left,
                    // "0" is pushed back as a token, so the expression ends with 0 on the stack.
                    if (tks.Count > 0)
                    {
                        token = tks.Pop();
                        if (token.Equals("els{")) evalrpn(tks);
                        else tks.Push(token);
                    }
                    else tks.Push("0");
                }
                else evalrpn(tks);
            }
            else if (op == "els{")
            {
                // Reached after a taken if block has run, so the else body is skipped up to its
                // "}".
                string token = tks.Pop();
                while (token != "}")
                {
                    token = tks.Pop();
                }
            }
            else if (!errorOps.Contains(op))
            {
                errorOps.Add(op);
            }
            // Each token adds one level of recursion.
            evalrpn(tks);
        }

        /// <summary>
        /// Wraps radians into [0, 2π); for example, −π/2 becomes 3π/2.
        /// </summary>
        private void RnorStack()
        {
            double rad = dblStack.Pop();
            while (rad < 0) rad += twoPi;
            while (rad >= twoPi) rad -= twoPi;
            dblStack.Push(rad);
        }

        private void DgrdStack()
        {
            double degs = dblStack.Pop();
            dblStack.Push(degs * degToRadFactor);
        }

        private void RddgStack()
        {
            double rad = dblStack.Pop();
            dblStack.Push(rad * radToDegFactor);
        }

        /// <summary>
        /// The top value is the start heading and the one below is the target, so "10 350 ddiff"
        /// gives GetAngleBetween(350, 10) = 20.
        /// </summary>
        private void HeadingDiffStack()
        {
            double h1 = dblStack.Pop();
            double h2 = dblStack.Pop();
            dblStack.Push(GeoCalc.GetAngleBetween(h1, h2));
        }

        /// <summary>
        /// Wraps degrees into [0, 360): −90 becomes 270 and 725 becomes 5.
        /// </summary>
        private void DNorStack()
        {
            double deg = dblStack.Pop();
            while (deg < 0) deg += 360;
            while (deg >= 360) deg -= 360;
            dblStack.Push(deg);
        }

        /// <summary>
        /// Math.Round rounds halves to even by default, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        private void NearStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(Math.Round(val));
        }

        private void ArcTangentStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(Math.Atan(val));
        }

        private void TangentStack()
        {
            double rds = dblStack.Pop();
            dblStack.Push(Math.Tan(rds));
        }

        private void ExpStack()
        {
            double pw = dblStack.Pop();
            dblStack.Push(Math.Exp(pw));
        }

        /// <summary>
        /// The top value is y, so "A B atg2" computes Atan2(B, A).
        /// </summary>
        private void Atan2Stack()
        {
            double yVal = dblStack.Pop();
            double xVal = dblStack.Pop();
            dblStack.Push(Math.Atan2(yVal, xVal));
        }

        private void SqrtStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(Math.Sqrt(val));
        }

        /// <summary>
        /// The top value is the number and the one below is the base, so "2 8 log" gives 3.
        /// </summary>
        private void LogStack()
        {
            double num = dblStack.Pop();
            double bs = dblStack.Pop();
            dblStack.Push(Math.Log(num, bs));
        }

        /// <summary>
        /// Adding 1 to the bit pattern gives the next representable double. For a positive finite
        /// input this is the spacing between doubles at that value; for 1.0 it is 2⁻⁵², about
        /// 2.22e−16.
        /// </summary>
        private void EpsStack()
        {
            //Smallest such that eps(x) + x != x
            double val = dblStack.Pop();
            double eps = BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(val) + 1) - val;
            dblStack.Push(eps);
        }


        private void AsinStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(Math.Asin(val));
        }

        private void SqrStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(val * val);
        }

        private void LogNatStack()
        {
            //natural logarithm
            double val = dblStack.Pop();
            dblStack.Push(Math.Log(val));
        }

        private void AcosStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(Math.Acos(val));
        }

        /// <summary>
        /// Computed as 1/tan; an input of 0 gives positive infinity.
        /// </summary>
        private void CotanStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(1.0 / Math.Tan(val));
        }

        private void CosStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(Math.Cos(val));
        }

        private void SinStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(Math.Sin(val));
        }

        private void Log10Stack()
        {
            //logarithm base 10
            double val = dblStack.Pop();
            dblStack.Push(Math.Log10(val));
        }

        /// <summary>
        /// Written as "value low high rng". It pushes 1 only when low &lt; value &lt; high, with
        /// both bounds excluded.
        /// </summary>
        private void RangeStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            double val = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b < val && val < a));
        }

        /// <summary>
        /// Convert.ToInt64 and ToInt32 round to the nearest integer (halves to even) rather than
        /// truncate. For example, "1 4 &lt;&lt;" gives 16 and "16 2 &gt;&gt;" gives 4.
        /// </summary>
        private void ShiftRightStack()
        {
            int b = Convert.ToInt32(dblStack.Pop());
            long a = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(a >> b));
        }

        private void ShiftLeftStack()
        {
            int b = Convert.ToInt32(dblStack.Pop());
            long a = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(a << b));
        }

        private void BitAndStack()
        {
            long a = Convert.ToInt64(dblStack.Pop());
            long b = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(a & b));
        }

        private void BitOrStack()
        {
            long a = Convert.ToInt64(dblStack.Pop());
            long b = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(a | b));
        }

        private void BitXOrStack()
        {
            long a = Convert.ToInt64(dblStack.Pop());
            long b = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(a ^ b));
        }

        private void BitNotStack()
        {
            long a = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(~a));
        }

        private void IncStack()
        {
            double val = dblStack.Pop();
            val += 1.0;
            dblStack.Push(val);
        }

        private void DecStack()
        {
            double val = dblStack.Pop();
            val--;
            dblStack.Push(val);
        }

        /// <summary>
        /// Comparisons and logic ops push 1.0 for true and 0.0 for false.
        /// </summary>
        private void EqualStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(a == b));
        }

        private void NotEqualStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(a != b));
        }

        /// <summary>
        /// The lower value is the left operand, so "5 3 &gt;=" tests 5 &gt;= 3 and gives 1.
        /// </summary>
        private void GTEqualStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b >= a));
        }

        private void LTEqualStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b <= a));
        }

        private void GreaterStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b > a));
        }

        private void LesserStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b < a));
        }

        private void NegateStack()
        {
            double val = dblStack.Pop();
            val *= -1.0;
            dblStack.Push(val);
        }

        /// <summary>
        /// Peek, not Pop: the stored value stays on the stack. For example, "5 s0" leaves 5 on the
        /// stack and in register 0.
        /// </summary>
        private void StoreRegister(string regName)
        {
            string sInd = regName.Substring(1);
            int ind = Int32.Parse(sInd);
            registers[ind] = dblStack.Peek();
        }

        /// <summary>
        /// The index is the text after the first character; "l3" reads register 3. An index outside
        /// 0..49 throws, and Parse returns 0.
        /// </summary>
        private void LoadRegister(string regName)
        {

            string sInd = regName.Substring(1);
            int ind = Int32.Parse(sInd);
            double val = registers[ind];
            dblStack.Push(val);
        }

        private void VarAssign(string varName)
        {
            double val = dblStack.Pop();
            assiList.Add(new RPNAssignment(varName, val));
        }

        private void PositiveStack()
        {
            double val = dblStack.Pop();
            if (val < 0) val *= -1.0;
            dblStack.Push(val);
        }

        /// <summary>
        /// With a single value on the stack the missing operand counts as 0, so "5 +" gives 5.
        /// </summary>
        private void AddStack()
        {
            double a = dblStack.Pop();
            double b = 0;
            if (dblStack.Count > 0)
                b = dblStack.Pop();
            dblStack.Push(b + a);
        }

        /// <summary>
        /// Computes lower − top, so "10 3 -" gives 7. A lone operand is subtracted from 0, so "5 -"
        /// gives −5.
        /// </summary>
        private void SubStack()
        {
            double a = dblStack.Pop();
            double b = 0;
            if (dblStack.Count > 0)
                b = dblStack.Pop();
            dblStack.Push(b - a);
        }

        private void MultStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(b * a);
        }

        /// <summary>
        /// Division by zero pushes 0 instead of infinity or NaN.
        /// </summary>
        private void DivStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            if (a != 0.0)
            {
                dblStack.Push(b / a);
                return;
            }
            dblStack.Push(0.0);
        }

        /// <summary>
        /// Both operands are rounded to int before dividing, and the result is truncated: "7 2 div"
        /// gives 3 and "7.6 2 div" gives 8/2 = 4. A divisor of 0 pushes 0.
        /// </summary>
        private void IntDivStack()
        {
            //this is integer division
            int a = Convert.ToInt32(dblStack.Pop());
            int b = Convert.ToInt32(dblStack.Pop());
            if (a != 0)
            {
                dblStack.Push(Convert.ToDouble(b / a));
                return;
            }
            dblStack.Push(0.0);
        }

        private void FloorStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(Math.Floor(val));
        }

        private void CeilStack()
        {
            double val = dblStack.Pop();
            dblStack.Push(Math.Ceiling(val));
        }

        private void PowStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Math.Pow(b, a));
        }

        /// <summary>
        /// When the whole stack holds one value, % truncates it toward zero ("7.8 %" gives 7).
        /// Otherwise it is the C# remainder of lower by top, with the sign of the lower value.
        /// </summary>
        private void ModuloStack()
        {
            if (dblStack.Count == 1)
            {
                double val1 = dblStack.Pop();
                dblStack.Push(Math.Truncate(val1));
                return;
            }
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(b % a);
        }

        /// <summary>
        /// With a single value on the stack, that value is pushed back as the result.
        /// </summary>
        private void MaxStack()
        {
            double a = dblStack.Pop();
            if (dblStack.Count > 0)
            {
                double b = dblStack.Pop();
                if (b > a)
                {
                    dblStack.Push(b);
                    return;
                }
            }
            dblStack.Push(a);
        }

        private void MinStack()
        {
            double a = dblStack.Pop();
            if (dblStack.Count > 0)
            {
                double b = dblStack.Pop();
                if (b < a)
                {
                    dblStack.Push(b);
                    return;
                }
            }
            dblStack.Push(a);
        }

        private void DuplicateStack()
        {
            double a = dblStack.Peek();
            dblStack.Push(a);
        }


        /// <summary>
        /// Values above 0 count as true, so negative numbers are false: "-1 not" gives 1.
        /// </summary>
        private void AndStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(a > 0 && b > 0));
        }

        private void OrStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(a > 0 || b > 0));
        }

        private void NotStack()
        {
            double a = dblStack.Pop();
            dblStack.Push((a > 0.0) ? 0.0 : 1.0);
        }
    }
}
