/*
 * Wraps Unity's legacy Network API for the server and client roles. A server starts with
 * StartServer, announces itself over LAN once initialized, and creates a NetSync for each
 * connecting player. A client searches by LAN broadcast and connects in ServerIPFound. The static
 * connectedClients count gates most Send methods, which forward to netSync. deliberateStop
 * separates StopClient from unexpected drops, after which the client searches again.
 */
using UnityEngine;

public class Net : MonoBehaviour
{
	// the rate at which the server is sending all the data (audio, video, key presses, ...) in Hertz
	private static int SEND_RATE = 8;
	
	/// <summary>
	/// Maximum connections passed to Network.InitializeServer.
	/// </summary>
	private static int NUMBER_OF_CONNECTIONS = 4;
	/// <summary>
	/// The server sets this as Network.incomingPassword and clients pass it to Network.Connect, so
	/// both sides must match.
	/// </summary>
	private static string NET_PASSWORD = "<net-password>";
	
	public GameObject netSyncPrefab;
	public NetSync netSync;
	
	/// <summary>
	/// Static and reset on every start or stop; on a client it counts only the server connection.
	/// </summary>
	public static int connectedClients;
	
	private Game game;
	private LANBroadcastService lanBroadcastService;
	private State state;
	/// <summary>
	/// Set only by StopClient and cleared by StartClient; while it is false, a disconnect restarts
	/// the client search.
	/// </summary>
	private bool deliberateStop;
	
	void Awake()
	{
		lanBroadcastService = GetComponent<LANBroadcastService>();
	}
	
	void OnDisable()
	{
		Network.Disconnect();
	}
	
	// gets called before the first Update
	void Start()
	{
		lanBroadcastService.Initialize(game);
	}
	
	public void Initialize(Game g)
	{
		game = g;
		state = game.state;
	}
	
	public void StartServer()
	{
		connectedClients = 0;
		Network.sendRate = SEND_RATE;
		Network.incomingPassword = NET_PASSWORD;
		// The false argument turns off NAT punchthrough.
		NetworkConnectionError error = Network.InitializeServer(NUMBER_OF_CONNECTIONS, state.GetPreferenceServerPort(), false);
		if(error != NetworkConnectionError.NoError)
		{
			Debug.Log("Error initializing Server: " + error);
		}
		else
		{
			Debug.Log("Server initialized without errors on port: " + state.GetPreferenceServerPort());
		}
	}
	
	public void StopServer()
	{
		Debug.Log("Stopping server, disconnected all connections");
		Network.Disconnect();
		connectedClients = 0;
		lanBroadcastService.StopBroadCasting();
	}
	
	public void StartClient()
	{
		connectedClients = 0;
		deliberateStop = false;	// resets this flag for the start of a new client
		lanBroadcastService.ipAddress = Network.player.ipAddress;
		LANBroadcastService.delJoinServer joinServerDelegate    = new LANBroadcastService.delJoinServer(ServerIPFound); 
		LANBroadcastService.delStartServer startServerDelegate = new LANBroadcastService.delStartServer(ServerStart); 
		lanBroadcastService.StartSearchBroadCasting(joinServerDelegate, startServerDelegate);
		game.SetConnectionStatus(connectedClients);
	}
	
	// when the client has been destroyed -> disconnect it
	public void StopClient()
	{
		Debug.Log("Stopping client, disconnected all connections");
		connectedClients = 0;
		deliberateStop = true;	// shuts off the auto reconnect on OnDisconnectedFromServer()
		if(netSync != null)
		{
			Destroy(netSync.gameObject);
		}
		
		Network.Disconnect();
		lanBroadcastService.StopBroadCasting();
	}
	
	void OnServerInitialized()
	{
		Debug.Log("Server initialized and ready.");
		game.SetConnectionStatus(connectedClients);
		lanBroadcastService.StartAnnounceBroadCasting();
	}
	
	// only gets called on the server
	void OnPlayerConnected(NetworkPlayer player)
	{
		Debug.Log("player connected " + player.ipAddress);
		connectedClients++;
		// Clears the server's own buffered RPCs and objects before instantiating again, so joining
		// clients receive one buffered NetSync, not one per earlier connection.
		Network.RemoveRPCs(Network.player);
        Network.DestroyPlayerObjects(Network.player);
		
		Network.Instantiate(netSyncPrefab, Vector3.zero, Quaternion.identity, 0);
		game.SetConnectionStatus(connectedClients);
		// Sends the current video dimension now that connectedClients is above zero.
		SendVideoDimension();
	}
	
	// only gets called on the client
	void OnConnectedToServer()
	{
		connectedClients++;
		game.SetConnectionStatus(connectedClients);
		Debug.Log("Connected to server " + connectedClients);
	}
	
	void OnFailedToConnect()
	{
		Debug.Log("Connection to server failed");
	}
	
	// only gets called on the server
	void OnPlayerDisconnected(NetworkPlayer p)
	{
		Debug.Log("player disconnects " + p.ipAddress);
		Network.RemoveRPCs(p);
		Network.DestroyPlayerObjects(p);
		connectedClients--;
		game.SetConnectionStatus(connectedClients);
	}
	
	// on the client side an unexpected disconnect from the server
	// --> recovering from network interruptions
	void OnDisconnectedFromServer(NetworkDisconnection nD)
	{
		// This callback also fires on the server after Network.Disconnect, so the role is checked
		// first.
		if(Network.isClient)
		{
			connectedClients--;
			// Destroy needs a non-null netSync here.
			Destroy(netSync.gameObject);
			netSync = null;
			lanBroadcastService.StopBroadCasting();
			if(!deliberateStop)
			{
				// start the client again
				StartClient();
			}
		}
		else	// otherwise it is the server
		{
			game.SetConnectionStatus(connectedClients);
		}
	}
	
	public void ServerIPFound(string ip)
	{
		NetworkConnectionError error = Network.Connect(ip, state.GetPreferenceServerPort(), NET_PASSWORD);
		if(error == NetworkConnectionError.NoError)
		{
			Debug.Log("Connected to server on port: " + state.GetPreferenceServerPort());
		}
	}
	
	/// <summary>
	/// Left empty; StartClient hands it to the LAN search as the start-server delegate.
	/// </summary>
	public void ServerStart()
	{
	}
	
	public void SendTrialTimerEnded()
	{
		// With no clients these Send methods do nothing.
		if(connectedClients > 0)
		{
			netSync.SendTrialTimerEnded();
		}
	}
	
	public void SendBatteryRecordingState(Lamp.State s)
	{
		if(connectedClients > 0)
		{
			netSync.SendBatteryRecordingState((int)s);
		}
	}
	
	public void SendVideoDimension()
	{
		if(connectedClients > 0)
		{
			netSync.SendVideoDimension();
		}
	}
	
	public void SendAudio(byte[] opusBytes)
	{
		// Unlike the other Send methods this has no client check, so netSync must already be set.
		netSync.SendAudio(opusBytes);
	}
	
	public void SendVideo(byte[] pixels)
	{
		netSync.SendVideo(pixels);
	}

	public void SendSensitivityKnobPos(int pos)
	{
		if(connectedClients > 0)
		{
			// The role picks the direction: the server sends to clients, a client sends to the
			// server.
			if(Network.isServer)
			{
				netSync.SendSensitivityKnobPosToClients(pos);
			}
			else
			{
				netSync.SendSensitivityKnobPosToServer(pos);
			}	
		}
	}
	
	public void SendContinueVideoToServer()
	{
		if(connectedClients > 0)
		{
			netSync.SendContinueVideoToServer();
		}
	}
	
	public void SendContinueVideoToClients()
	{
		if(connectedClients > 0)
		{
			netSync.SendContinueVideoToClients();
		}
	}
	
	public void SendPauseVideoToClients()
	{
		if(connectedClients > 0)
		{
			netSync.SendPauseVideoToClients();
		}
	}
}
