// Stand-in for the disc-publishing server's client API (namespace Rimage.Client.Api), which no registry
// serves: only the members that the disc-order client calls. It talks to the server over TCP, one XML
// message a line. Order statuses go to the listener of the order that they name, dialogs to the server
// event listener, each on one dispatch thread so that a listener may wait on the console; any other
// message answers the pending ExecuteServerRequest.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace Rimage.Client.Api
{
	public interface IServerEventListener
	{
		void OnServerAlert(string receivedXmlAlert);
	}

	public interface IOrderStatusListener
	{
		void OnStatus(string receivedXmlOrderStatus);
	}

	public class COrderDescription
	{
		public COrderDescription(string orderType, string orderId)
		{
			OrderType = orderType;
			OrderId = orderId;
		}

		public string OrderType { get; }

		public string OrderId { get; }
	}

	public class CImageOrderDescription : COrderDescription
	{
		public CImageOrderDescription(string orderId) : base("ImageOrder", orderId)
		{
		}
	}

	public class CProductionOrderDescription : COrderDescription
	{
		public CProductionOrderDescription(string orderId) : base("ProductionOrder", orderId)
		{
		}
	}

	public class CSystemManager
	{
		private static CSystemManager s_instance;

		private TcpClient m_client;
		private StreamWriter m_writer;
		private readonly BlockingCollection<Action> m_events = new BlockingCollection<Action>();
		private readonly BlockingCollection<string> m_answers = new BlockingCollection<string>();
		private readonly object m_requestLock = new object();

		public static void Initialize()
		{
			s_instance = new CSystemManager();
		}

		public static CSystemManager GetInstance()
		{
			return s_instance;
		}

		public static void RemoveInstance()
		{
			s_instance = null;
		}

		// Releases what the API keeps beside the connection: the order listeners.
		public static void Terminate()
		{
			COrderManager.RemoveInstance();
		}

		public void Connect(string clientId, string host, string port)
		{
			m_client = new TcpClient(host, int.Parse(port));
			m_writer = new StreamWriter(m_client.GetStream()) { AutoFlush = true };
			StreamReader reader = new StreamReader(m_client.GetStream());
			new Thread(() => Read(reader)) { IsBackground = true }.Start();
			new Thread(Dispatch) { IsBackground = true }.Start();
		}

		public void Disconnect()
		{
			m_client.Close();
		}

		internal void Send(string xml)
		{
			lock (m_writer)
				m_writer.WriteLine(xml);
		}

		// Sends a request and waits for the server's answer.
		internal string Request(string xml)
		{
			lock (m_requestLock)
			{
				Send(xml);
				return m_answers.Take();
			}
		}

		internal static XmlElement Root(string xml)
		{
			XmlDocument document = new XmlDocument { XmlResolver = null };
			document.LoadXml(xml);
			return document.DocumentElement;
		}

		private void Read(StreamReader reader)
		{
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string message = line;
					XmlElement root = Root(message);
					if (root.Name.EndsWith("Dialog"))
						m_events.Add(() => CServerManager.GetInstance().OnServerAlert(message));
					else if (root.Name.EndsWith("Status"))
						m_events.Add(() => COrderManager.GetInstance().OnStatus(
							root.Name.Substring(0, root.Name.Length - "Status".Length), root.GetAttribute("OrderId"), message));
					else
						m_answers.Add(message);
				}
			}
			catch (IOException)
			{
				// Disconnect closed the connection.
			}
			catch (ObjectDisposedException)
			{
			}
			m_events.CompleteAdding();
			m_answers.CompleteAdding();
		}

		private void Dispatch()
		{
			foreach (Action dispatch in m_events.GetConsumingEnumerable())
				dispatch();
		}
	}

	public class CServerManager
	{
		private static CServerManager s_instance;

		private IServerEventListener m_listener;

		public static CServerManager GetInstance()
		{
			if (s_instance == null)
				s_instance = new CServerManager();
			return s_instance;
		}

		public static void RemoveInstance()
		{
			s_instance = null;
		}

		public void ListenForServerEvents(IServerEventListener listener)
		{
			m_listener = listener;
		}

		public void RemoveServerEventListener()
		{
			m_listener = null;
		}

		// The server named by serverId is the one at the other end of the connection.
		public string ExecuteServerRequest(string serverId, string xml)
		{
			return CSystemManager.GetInstance().Request(xml);
		}

		internal void OnServerAlert(string xml)
		{
			if (m_listener != null)
				m_listener.OnServerAlert(xml);
		}
	}

	public class COrderManager
	{
		private static COrderManager s_instance;

		private readonly ConcurrentDictionary<string, IOrderStatusListener> m_listeners =
			new ConcurrentDictionary<string, IOrderStatusListener>();

		public static COrderManager GetInstance()
		{
			if (s_instance == null)
				s_instance = new COrderManager();
			return s_instance;
		}

		internal static void RemoveInstance()
		{
			s_instance = null;
		}

		// Sends an ImageOrder or ProductionOrder and hands the statuses of that order to the listener.
		public COrderDescription SubmitOrder(string xml, IOrderStatusListener listener)
		{
			XmlElement root = CSystemManager.Root(xml);
			string orderId = root.GetAttribute("OrderId");
			COrderDescription description;
			if (root.Name == "ImageOrder")
				description = new CImageOrderDescription(orderId);
			else if (root.Name == "ProductionOrder")
				description = new CProductionOrderDescription(orderId);
			else
				throw new ArgumentException("Not an order: " + root.Name);
			m_listeners[description.OrderType + "/" + orderId] = listener;
			CSystemManager.GetInstance().Send(xml);
			return description;
		}

		public void StopListeningForOrder(COrderDescription description)
		{
			m_listeners.TryRemove(description.OrderType + "/" + description.OrderId, out _);
		}

		internal void OnStatus(string orderType, string orderId, string xml)
		{
			IOrderStatusListener listener;
			if (m_listeners.TryGetValue(orderType + "/" + orderId, out listener))
				listener.OnStatus(xml);
		}
	}
}
