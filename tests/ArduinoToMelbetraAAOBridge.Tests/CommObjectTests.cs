/*
 * Checks CommObject's registry of variable names. A name is added only once, a String name is kept
 * in getstringvars and others in getvars, and asking for the value of an unknown name registers it
 * and returns zero or an empty string.
 */
using ArduinoToMelbetraAAOBridge.JSON;
using Xunit;

public class CommObjectTests
{
    [Fact]
    public void AddVarSortsStringNamesApartAndSkipsANameItHas()
    {
        CommObject comm = new CommObject();

        Assert.True(comm.AddVar(new SimVar { var = "(A:ATC ID, String)" }));
        Assert.True(comm.AddVar(new SimVar { var = "(A:HEADING, Degrees)" }));
        // A repeated AddVar returns false and adds nothing, as the single-entry checks below
        // confirm.
        Assert.False(comm.AddVar(new SimVar { var = "(A:HEADING, Degrees)" }));
        Assert.False(comm.AddVar(new SimVar { var = "(A:ATC ID, String)" }));

        Assert.Equal("(A:ATC ID, String)", Assert.Single(comm.getstringvars).var);
        Assert.Equal("(A:HEADING, Degrees)", Assert.Single(comm.getvars).var);
    }

    [Fact]
    public void GetValueOfAnUnknownNameGivesZeroAndRegistersIt()
    {
        CommObject comm = new CommObject();

        Assert.Equal(0, comm.GetValue("(L:GEAR, Number)"));

        Assert.Equal("(L:GEAR, Number)", Assert.Single(comm.getvars).var);
    }

    [Fact]
    public void GetStringValueOfAnUnknownStringNameRegistersItEmpty()
    {
        CommObject comm = new CommObject();

        Assert.Equal("", comm.GetStringValue("(A:ATC ID, String)"));
        // Asking twice still leaves one entry.
        Assert.Equal("", comm.GetStringValue("(A:ATC ID, String)"));

        Assert.Equal("(A:ATC ID, String)".Length + 24, Assert.Single(comm.getstringvars).length());
    }
}
