/*
 * Reads one formula line from the console, passes it to an AcidParser built with two fixed
 * strings, and prints what ParseAdvanced returns.
 */
using System;
using Acid_Library;

namespace CSharpSample
{
	class MainClass
	{
		public static void Main(string[] args)
		{
			string input;
			
			string output;

			AcidParser parser = new AcidParser("User", "Serial");

			Console.WriteLine("Enter Formula");
			
			// ReadLine returns null at end of input, and that null is passed to the parser
			// unchecked.
			input = Console.ReadLine();
			
			output = parser.ParseAdvanced(input);
			
			Console.WriteLine(output);
		}
	}
}
