/*
 * Runs the formula console's Main with redirected input and checks that it prompts, then prints
 * 2+3*4 as 14.
 */
using System;
using System.IO;
using Xunit;

namespace SampleTests
{
	public class FormulaConsoleTests
	{
		[Fact]
		public void PrintsTheValueOfTheEnteredFormula()
		{
			StringWriter output = new StringWriter();
			Console.SetIn(new StringReader("2+3*4\n"));
			Console.SetOut(output);

			CSharpSample.MainClass.Main(new string[0]);

			Assert.Equal("Enter Formula\n14\n", output.ToString().Replace("\r", ""));
		}
	}
}
