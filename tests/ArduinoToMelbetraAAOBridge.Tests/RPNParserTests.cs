/*
 * Checks RPNParser.Parse on postfix strings: arithmetic, comparisons and logic giving 1 or 0,
 * if/els branches, numbered registers, strict range tests, shifts, heading difference and division
 * by zero.
 */
using ArduinoToMelbetraAAOBridge;
using Xunit;

public class RPNParserTests
{
    readonly RPNParser parser = new RPNParser();

    [Fact]
    public void ArithmeticTakesAMissingOperandOfPlusAndMinusAsZero()
    {
        Assert.Equal(20, parser.Parse("2 3 + 4 *"));
        Assert.Equal(3.5, parser.Parse("10 3 - 2 /"));
        // With a single operand, "5 -" is taken as 0 − 5 = −5 and "5 +" as 0 + 5 = 5.
        Assert.Equal(-5, parser.Parse("5 -"));
        Assert.Equal(5, parser.Parse("5 +"));
    }

    [Fact]
    public void ComparisonsAndLogicGiveOneOrZero()
    {
        Assert.Equal(1, parser.Parse("3 2 >"));
        Assert.Equal(0, parser.Parse("3 2 <="));
        Assert.Equal(1, parser.Parse("2 2 =="));
        Assert.Equal(0, parser.Parse("1 0 and"));
        Assert.Equal(1, parser.Parse("1 0 or"));
        Assert.Equal(1, parser.Parse("-1 not"));
    }

    [Fact]
    public void IfRunsItsBranchAndElsTheOtherOne()
    {
        Assert.Equal(10, parser.Parse("1 if{ 10 } els{ 20 }"));
        Assert.Equal(20, parser.Parse("0 if{ 10 } els{ 20 }"));
    }

    [Fact]
    public void RegistersKeepTheirValuesAndOneOutOfRangeGivesZero()
    {
        // Traced: s3 stores 5 and leaves it on the stack, 5 + 3 = 8, l3 pushes 5 again, and 8 × 5
        // = 40. The next Parse on the same parser still reads 5 from register 3.
        Assert.Equal(40, parser.Parse("5 s3 3 + l3 *"));
        Assert.Equal(5, parser.Parse("l3"));
        Assert.Equal(0, parser.Parse("5 s50"));
    }

    [Fact]
    public void RangeIsTrueOnlyStrictlyBetweenTheLowerAndTheUpperBound()
    {
        Assert.Equal(1, parser.Parse("5 1 10 rng"));
        Assert.Equal(0, parser.Parse("10 1 10 rng"));
        Assert.Equal(0, parser.Parse("0 1 10 rng"));
    }

    [Fact]
    public void ShiftsTakeTheCountFromTheTop()
    {
        Assert.Equal(4, parser.Parse("8 1 >>"));
        Assert.Equal(8, parser.Parse("1 3 <<"));
    }

    [Fact]
    public void HeadingDifferenceTurnsAcrossNorth()
    {
        // With 10 then 350 the result is +20, the turn from 350 to 10 across north; swapping the
        // two gives −20.
        Assert.Equal(20, parser.Parse("10 350 ddiff"));
        Assert.Equal(-20, parser.Parse("350 10 ddiff"));
    }

    [Fact]
    public void DivisionByZeroGivesZero()
    {
        Assert.Equal(0, parser.Parse("5 0 /"));
        Assert.Equal(0, parser.Parse("5 0 div"));
    }
}
