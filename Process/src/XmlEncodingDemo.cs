/*
 * Creates a Process_Messenger, passes three literal strings to its Xmlencoder and prints the
 * returned string.
 */
using System;

namespace Process
{
	class XmlEncodingDemo
	{
		[STAThread]
		static void Main(string[] args)
		{
			Process_Messenger obj = new Process_Messenger();

			string output = obj.Xmlencoder("hi sam","localhost","2025");
			Console.WriteLine(output);
		}
	}
}
