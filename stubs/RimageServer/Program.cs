// Stand-in for the disc-publishing server, which drives recorders and printers and is not rebuilt here.
// It listens on loopback at port 2506 and takes one XML message a line. For each ImageOrder it sends
// that order's statuses, in progress and then COMPLETED. For each ProductionOrder, one at a time, it
// raises an AlertDialog with two buttons, answers the client's ProductionServerRequest for it with a
// DialogAction, then sends the order's statuses: up to COMPLETED, or CANCELLED when cancel was chosen.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace RimageServer
{
	class Program
	{
		const string ServerId = "StandInServer";

		static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 2506);
			listener.Start();
			Console.WriteLine("Stand-in disc server listening on localhost at port 2506.");
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		// Serves one client: reads its messages, and runs its production orders one after the other.
		static void Serve(TcpClient client)
		{
			StreamReader reader = new StreamReader(client.GetStream());
			StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
			BlockingCollection<XElement> productionOrders = new BlockingCollection<XElement>();
			BlockingCollection<XElement> requests = new BlockingCollection<XElement>();
			Action<XElement> send = message =>
			{
				string line = new XDocument(new XDocumentType(message.Name.LocalName, null,
					"C:\\Rimage\\XML\\" + message.Name.LocalName + "_1.0.dtd", null), message).ToString(SaveOptions.DisableFormatting);
				lock (writer)
					writer.WriteLine(line);
			};
			new Thread(() =>
			{
				foreach (XElement order in productionOrders.GetConsumingEnumerable())
					Produce(order, requests, send);
			}) { IsBackground = true }.Start();
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					XElement message = XDocument.Parse(line).Root;
					if (message.Name == "ImageOrder")
						Task.Run(() => Image(message, send));
					else if (message.Name == "ProductionOrder")
						productionOrders.Add(message);
					else if (message.Name == "ProductionServerRequest")
						requests.Add(message);
				}
			}
			catch (IOException)
			{
				// The client went away.
			}
			productionOrders.CompleteAdding();
			requests.CompleteAdding();
			client.Close();
		}

		static XElement Status(string root, XElement order, params object[] status)
		{
			return new XElement(root, new XAttribute("OrderId", (string)order.Attribute("OrderId")),
				new XAttribute("ClientId", (string)order.Attribute("ClientId")), new XElement("Status", status));
		}

		static void Image(XElement order, Action<XElement> send)
		{
			Thread.Sleep(500);
			send(Status("ImageOrderStatus", order, new XAttribute("State", "IN_PROGRESS"), new XAttribute("PercentCompleted", "50")));
			Thread.Sleep(500);
			send(Status("ImageOrderStatus", order, new XAttribute("State", "COMPLETED"), new XAttribute("PercentCompleted", "100")));
		}

		static void Produce(XElement order, BlockingCollection<XElement> requests, Action<XElement> send)
		{
			string orderId = (string)order.Attribute("OrderId");
			string dialogId = "Dialog-" + orderId;
			send(new XElement("AlertDialog", new XAttribute("ID", dialogId), new XAttribute("ServerId", ServerId),
				new XAttribute("Title", "Production order " + orderId),
				new XAttribute("Message", "Ready to record " + (string)order.Attribute("Copies") + " " +
					(string)order.Element("Media").Attribute("Type") + " discs for order " + orderId + "."),
				new XElement("TwoButton", new XElement("Left", new XAttribute("Text", "Continue")),
					new XElement("Right", new XAttribute("Text", "Cancel")))));
			XElement action;
			do
				action = requests.Take().Element("SetDialogAction");
			while ((string)action.Attribute("DialogId") != dialogId);
			bool cancel = (string)action.Attribute("Button") == "Second";
			send(new XElement("DialogAction", new XAttribute("ServerId", ServerId), new XAttribute("DialogId", dialogId),
				new XAttribute("Button", cancel ? "2" : "1"), new XAttribute("Name", cancel ? "Cancel" : "Continue")));
			Thread.Sleep(500);
			if (cancel)
			{
				send(Status("ProductionOrderStatus", order, new XAttribute("Stage", "Recording"), new XAttribute("State", "CANCELLED"),
					new XAttribute("PercentCompleted", "0"), new XAttribute("ErrorMessage", "Cancelled at dialog " + dialogId)));
				return;
			}
			send(Status("ProductionOrderStatus", order, new XAttribute("Stage", "Recording"), new XAttribute("State", "IN_PROGRESS"),
				new XAttribute("PercentCompleted", "50")));
			Thread.Sleep(500);
			send(Status("ProductionOrderStatus", order, new XAttribute("Stage", "Printing"), new XAttribute("State", "COMPLETED"),
				new XAttribute("PercentCompleted", "100")));
		}
	}
}
