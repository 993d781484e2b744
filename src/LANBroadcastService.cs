// LAN discovery for Net: the server announces itself by UDP on the broadcast port, a client joins the first server it hears.
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class LANBroadcastService : MonoBehaviour {
	public delegate void delJoinServer(string strIP);
	public delegate void delStartServer();

	private const string ANNOUNCEMENT = "BabyMonitorServer";
	private const float ANNOUNCE_INTERVAL = 1f;

	public string ipAddress;

	private Game game;
	private UdpClient searchClient;
	private delJoinServer joinServer;

	public void Initialize(Game g) {
		game = g;
	}

	// server: repeats the announcement until StopBroadCasting
	public void StartAnnounceBroadCasting() {
		StopBroadCasting();
		InvokeRepeating("Announce", 0f, ANNOUNCE_INTERVAL);
	}

	private void Announce() {
		byte[] bytes = Encoding.ASCII.GetBytes(ANNOUNCEMENT);
		// a new socket each time, so that every client listening on the shared port gets its turn
		using(UdpClient udp = new UdpClient()) {
			udp.EnableBroadcast = true;
			udp.Send(bytes, bytes.Length, new IPEndPoint(GetBroadcastAddress(), game.state.GetPreferenceBroadcastPort()));
		}
	}

	// client: listens on the broadcast port; Update hands the first server found to join
	public void StartSearchBroadCasting(delJoinServer join, delStartServer start) {
		StopBroadCasting();
		joinServer = join;
		IPAddress address = IPAddress.IsLoopback(GetBroadcastAddress()) ? IPAddress.Loopback : IPAddress.Any;
		searchClient = new UdpClient();
		searchClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		searchClient.Client.Bind(new IPEndPoint(address, game.state.GetPreferenceBroadcastPort()));
	}

	public void StopBroadCasting() {
		CancelInvoke("Announce");
		if(searchClient != null) {
			searchClient.Close();
			searchClient = null;
		}
		joinServer = null;
	}

	void Update() {
		while(searchClient != null && searchClient.Available > 0) {
			IPEndPoint sender = null;
			byte[] bytes = searchClient.Receive(ref sender);
			if(Encoding.ASCII.GetString(bytes) == ANNOUNCEMENT) {
				delJoinServer join = joinServer;
				StopBroadCasting();
				join(sender.Address.ToString());
			}
		}
	}

	void OnDisable() {
		StopBroadCasting();
	}

	private static IPAddress GetBroadcastAddress() {
		return IPAddress.Parse(Environment.GetEnvironmentVariable("MONITOR_BROADCAST_ADDRESS") ?? "255.255.255.255");
	}
}
