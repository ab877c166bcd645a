/*
 * Drives Program's entry points, redirecting the console for Main and setting the static Flag for
 * GetFlag.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AwaitMe;
using Xunit;

public class ProgramTests
{
	[Theory]
	[InlineData("12345\n\n", true)]
	[InlineData("", false)]
	public async Task MainRejectsWrongSerialsAndSaysGoodbye(string input, bool rejected)
	{
		var output = new StringWriter();
		Console.SetIn(new StringReader(input));
		Console.SetOut(output);

		await Program.Main();

		Assert.Contains("Made by Robin", output.ToString());
		// The test expects a serial plus a blank line to print the rejection, and empty input to
		// print none.
		Assert.Equal(rejected, output.ToString().Contains("Not valid!"));
		Assert.EndsWith("I will ~~await~~ your return!" + Environment.NewLine, output.ToString());
	}

	/// <summary>
	/// Each serial breaks the all-zero 5-5-5-5 shape in one way: a short last group, three groups,
	/// uneven lengths, or a non-hex G. The last row keeps the shape but still fails.
	/// </summary>
	[Theory]
	[InlineData("00000-00000-00000-0000")]
	[InlineData("00000000-0000000-000000")]
	[InlineData("000000-0000-00000-00000")]
	[InlineData("0000G-00000-00000-00000")]
	[InlineData("00000-00000-00000-00000")]
	public void IsValidRejectsEachFailingStep(string serial)
	{
		Assert.False(Program.IsValid(serial));
	}

	[Theory]
	[InlineData(3, 3)]
	[InlineData(0, 1)]
	public void ComputeRunsTheBodyAtLeastOnce(int index, int expected)
	{
		Assert.Equal(expected, Program.Compute(index));
	}

	[Fact]
	public void GetFlagRepeatsAShortKey()
	{
		Program.Flag = new byte[] { 0x60, 0x60, 0x62 };
		try
		{
			// 0x60^1, 0x60^2 and 0x62^1 give 0x61, 0x62, 0x63, which is "abc", so the key wraps
			// around.
			Assert.Equal("abc", Program.GetFlag(new byte[] { 1, 2 }));
		}
		finally
		{
			// Flag is static, so it is reset for other tests.
			Program.Flag = new byte[0];
		}
	}
}
