using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Rimage.Client.Api;
using RimageCSharp;
using Xunit;

// The tests share the console and the client API's instances.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SampleTests
{
	public class DiscOrderTests
	{
		// The repository root, from which the programs start and find stubs/XML.
		private static readonly string Root = FindRoot(AppContext.BaseDirectory);

		/// <summary>
		/// Climbs parent folders, one per call, until one holds the solution file.
		/// </summary>
		private static string FindRoot(string folder)
		{
			return File.Exists(Path.Combine(folder, "CSharpSamples.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder));
		}

		private static Process Start(string program)
		{
			// The program is a built dll beside the test assembly, but it runs with the repository
			// root as its working directory.
			ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program))
			{
				WorkingDirectory = Root,
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			};
			return Process.Start(info);
		}

		// Runs the client to its end and returns what it printed.
		private static string RunClient(string input, int expectedExitCode)
		{
			using (Process client = Start("RimageCSharp.dll"))
			{
				// Closing input after writing it all means any read past the given answers ends
				// instead of waiting.
				client.StandardInput.Write(input);
				client.StandardInput.Close();
				// Output is read asynchronously before waiting, so a full output pipe cannot stall
				// the child while the test waits for it to exit.
				Task<string> output = client.StandardOutput.ReadToEndAsync();
				bool ended = client.WaitForExit(60000);
				if (!ended)
					client.Kill();
				// A killed client fails here, and the message shows what it printed before it
				// hung.
				Assert.True(ended, "The client did not end: " + output.Result);
				Assert.Equal(expectedExitCode, client.ExitCode);
				// Carriage returns are removed so the patterns below, written with \n, match on
				// every platform.
				return output.Result.Replace("\r", "");
			}
		}

		private static int Count(string text, string pattern)
		{
			return Regex.Matches(text, pattern).Count;
		}

		[Fact]
		public void OrdersRunThroughTheStandInServerAndTheClientEnds()
		{
			using (Process server = Start("RimageServer.dll"))
			{
				try
				{
					// Waiting for the server's first line makes sure it is listening before the
					// client tries to connect.
					Assert.StartsWith("Stand-in disc server listening", server.StandardOutput.ReadLine());

					// The three answers pick Continue, Cancel, Continue for the three production
					// dialogs, so two orders are built and one is cancelled.
					string output = RunClient("1\n2\n1\n", 0);

					Assert.Equal(3, Count(output, @"Image order ID sampleOrder0\d sent\."));
					Assert.Equal(3, Count(output, @"Image order ID sampleOrder0\d completed\. Production order ID sampleOrder0\d sent\."));
					Assert.Equal(3, Count(output, @"    1\. Continue\n    2\. Cancel\n"));
					Assert.Equal(2, Count(output, @"Number 1 - Continue is selected and taken by the server\."));
					Assert.Equal(1, Count(output, @"Number 2 - Cancel is selected and taken by the server\."));
					Assert.Equal(2, Count(output, @"The discs for order ID sampleOrder0\d have been built\."));
					Assert.Equal(1, Count(output, @"Production order ID sampleOrder0\d cancelled with message: \S"));
					Assert.EndsWith("The application will be shut down in 5 seconds.\n", output);
				}
				finally
				{
					server.Kill();
					server.WaitForExit();
				}
			}
		}

		[Fact]
		public void ClientSaysItCannotConnectWithoutAServer()
		{
			// With no server on port 2506, the client fails to connect and exits with code 1.
			string output = RunClient("", 1);

			Assert.StartsWith("Failed to setup connection with localhost at port 2506\n", output);
		}

		[Fact]
		public void ClientEndsWhenTheServerRejectsEveryOrder()
		{
			TcpListener server = new TcpListener(IPAddress.Loopback, int.Parse(UserData.USER_PORT));
			server.Start();
			try
			{
				// The server resets the connection as soon as it takes it.
				Task.Run(() => server.AcceptTcpClient().Client.Close(0));

				string output = RunClient("", 0);

				// Each of the three image orders fails to send, yet the client still reaches its
				// normal shutdown with exit code 0.
				Assert.Equal(3, Count(output, @"Sending image order ID sampleOrder0\d failed\."));
				Assert.EndsWith("The application will be shut down in 5 seconds.\n", output);
			}
			finally
			{
				server.Stop();
			}
		}

		private static readonly Type Sample = typeof(RimageCSharp.CSharpSample);

		private static object StaticField(string name)
		{
			// Reads a private static field of the client class.
			return Sample.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}

		// A received message as the server sends it, with a DOCTYPE in a folder of the server's.
		private static string Message(string root, string body)
		{
			return "<?xml version=\"1.0\"?><!DOCTYPE " + root + " SYSTEM \"C:\\Rimage\\XML\\" + root + "_1.0.dtd\">" + body;
		}

		private static string Capture(string input, Action action)
		{
			StringWriter output = new StringWriter();
			// The listeners are expected to find stubs/XML from the current directory, so it is
			// set to the repository root.
			Directory.SetCurrentDirectory(Root);
			Console.SetIn(new StringReader(input));
			Console.SetOut(output);
			// The action runs on another task with a 10-second limit, so a listener left waiting
			// for console input fails the test instead of hanging it.
			Assert.True(Task.Run(action).Wait(10000), "Still waiting: " + output);
			return output.ToString().Replace("\r", "");
		}

		[Fact]
		public void FailedAndCancelledOrdersAreCountedDownWithTheirErrors()
		{
			// The constructor is non-public, hence the Activator overload that permits it.
			Activator.CreateInstance(Sample, true);
			// Registers the three orders in the client's table so the listeners can find them by
			// OrderId.
			Hashtable orders = (Hashtable)StaticField("m_objOrdDescTable");
			orders.Add("sampleOrder01", new CImageOrderDescription("sampleOrder01"));
			orders.Add("sampleOrder02", new CImageOrderDescription("sampleOrder02"));
			orders.Add("sampleOrder03", new CProductionOrderDescription("sampleOrder03"));

			string output = Capture("", () =>
			{
				new RimageCSharp.CSharpSample.CImageOrderStatusListener().OnStatus(Message("ImageOrderStatus",
					"<ImageOrderStatus OrderId=\"sampleOrder01\"><Status State=\"FAILED\" PercentCompleted=\"10\" ErrorCode=\"E4\" ErrorMessage=\"No source\"/></ImageOrderStatus>"));
				new RimageCSharp.CSharpSample.CImageOrderStatusListener().OnStatus(Message("ImageOrderStatus",
					"<ImageOrderStatus OrderId=\"sampleOrder02\"><Status State=\"CANCELLED\" ErrorMessage=\"By operator\"/></ImageOrderStatus>"));
				new RimageCSharp.CSharpSample.CProductionOrderStatusListener().OnStatus(Message("ProductionOrderStatus",
					"<ProductionOrderStatus OrderId=\"sampleOrder03\"><Status Stage=\"Recording\" State=\"FAILED\" ErrorCode=\"E7\" ErrorMessage=\"Bad disc\"/></ProductionOrderStatus>"));
			});

			Assert.Contains("Image order ID sampleOrder01 failed with error code: E4; error message: No source\n", output);
			Assert.Contains("Image order ID sampleOrder02 cancelled with message: By operator\n", output);
			// The failed production status has no PercentCompleted, so the percent in this line is
			// empty.
			Assert.Contains("Production order ID sampleOrder03 is recording failed: % completed.\n", output);
			Assert.Contains("Production order ID sampleOrder03 failed with error code: E7; error message: Bad disc\n", output);
			// No failed or cancelled image order should lead to a production order being sent.
			Assert.DoesNotContain("sent", output);
			// Every order ended by failing or being cancelled, so the count is down to zero and
			// the table is empty.
			Assert.Equal(0, (int)StaticField("m_iCount"));
			Assert.Empty(orders);
		}

		[Fact]
		public void UnreadableMessagesAreDropped()
		{
			IServerEventListener listener = (IServerEventListener)Activator.CreateInstance(
				Sample.GetNestedType("CMyServerEventListener", BindingFlags.NonPublic));

			string output = Capture("", () =>
			{
				// Cut short.
				new RimageCSharp.CSharpSample.CImageOrderStatusListener().OnStatus(Message("ImageOrderStatus",
					"<ImageOrderStatus OrderId=\"sampleOrder01\"><Status State=\"IN_PROGRESS\"/>"));
				// No DTD for it in stubs/XML.
				listener.OnServerAlert(Message("PrinterDialog", "<PrinterDialog ID=\"D8\" ServerId=\"S1\"/>"));
			});

			// Both messages are dropped without anything being printed.
			Assert.Equal("", output);
		}

		[Theory]
		[InlineData("<ErrorDialog ID=\"D7\" ServerId=\"S1\" Title=\"Recorder\" Message=\"Disc stuck\" Device=\"Recorder 2\" ErrorCode=\"E12\">" +
			"<Buttons><Top Text=\"Abort\"/><Middle Text=\"Skip\"/><Bottom Text=\"Retry\"/></Buttons></ErrorDialog>",
			"Error Title [Recorder] received from Server [S1] about Device [Recorder 2]:\nE12 - Disc stuck\n" +
			"    1. Abort\n    2. Skip\n    3. Retry\n", "4\n3\n", "Third")]
		[InlineData("<AlertDialog ID=\"D7\" ServerId=\"S1\" Title=\"Printer\" Message=\"Ribbon low\"><OneButton Text=\"OK\"/></AlertDialog>",
			"Alert Title [Printer] received from Server [S1]:\nRibbon low\n    1. OK\n", "2\n1\n", "First")]
		public async Task DialogShowsItsButtonsAndSendsTheChosenOne(string dialog, string shown, string input, string button)
		{
			// Port 0 lets the system choose a free port.
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			CSystemManager.Initialize();
			CSystemManager.GetInstance().Connect(UserData.CLIENT_ID, UserData.USER_HOST, ((IPEndPoint)server.LocalEndpoint).Port.ToString());
			using (TcpClient connection = server.AcceptTcpClient())
			{
				// The test answers the client's request as the server would.
				Task<string> request = Task.Run(() =>
				{
					string line = new StreamReader(connection.GetStream()).ReadLine();
					new StreamWriter(connection.GetStream()) { AutoFlush = true }.WriteLine(Message("DialogAction",
						"<DialogAction ServerId=\"S1\" DialogId=\"D7\" Button=\"9\" Name=\"Chosen\"/>"));
					return line;
				});
				IServerEventListener listener = (IServerEventListener)Activator.CreateInstance(
					Sample.GetNestedType("CMyServerEventListener", BindingFlags.NonPublic));

				// The DOCTYPE root name is cut from the dialog text between its '<' and first
				// space, for example ErrorDialog.
				string output = Capture(input, () => listener.OnServerAlert(Message(dialog.Substring(1, dialog.IndexOf(' ') - 1), dialog)));

				// The first entry in each case is out of range (4 for three buttons, 2 for one
				// button) and is asked for again. The printed choice, 9 - Chosen, comes from the
				// server's answer and not from the entered number.
				Assert.Equal(shown + "Please enter the number of your choice: An invalide number entered. Please enter " +
					"the number of your choice again: Number 9 - Chosen is selected and taken by the server.\n", output);
				Assert.Contains("<ProductionServerRequest ServerId=\"S1\" ClientId=\"SampleClient\"><SetDialogAction DialogId=\"D7\" Button=\"" +
					button + "\" /></ProductionServerRequest>", await request);
			}
			// Closes the connection and clears the shared instance so later tests do not see it.
			CSystemManager.GetInstance().Disconnect();
			CSystemManager.RemoveInstance();
			server.Stop();
		}
	}
}
