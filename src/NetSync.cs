/*
 * Relays video, audio and control messages between server and clients through a Unity NetworkView.
 * Each Send method invokes a named RPC on the other peers, or only on the server, and the matching
 * Receive method on the far side passes the payload to the Monitor. Float sample arrays travel as
 * BinaryFormatter bytes, and a binder limits what may be rebuilt from them. OnNetworkInstantiate
 * must run before any Send or Receive, because it fills the net and monitor references and
 * registers this instance with Net.
 */
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class NetSync : MonoBehaviour {
    private NetworkView netView;
    private Net net;
    private Monitor monitor;

    // Use this for initialization
    void Awake () {
        netView = GetComponent<NetworkView>();
    }
    
        void Start () {
		
	}

        void OnNetworkInstantiate(NetworkMessageInfo info){
        net = (Net) GameObject.Find("/Net").GetComponent("Net");
        monitor = (Monitor) GameObject.Find("/Monitor").GetComponent("Monitor");
        
        // Network.RemoveRPCs drops the buffered RPCs kept for this view ID, so they are not
        // replayed to peers that connect later.
        if(Network.isServer){
            //Als alle NetViews op Network Level worden bijgehouden komen sommige NetViews dubbel voor, vanwege een onbekende reden
            Network.RemoveRPCs(netView.viewID);
        }

        net.netSync = this;
    }

    // For the server
    public void SendVideoDimension(){
        // RPCs are resolved by their string name, so each string must match the name of a method
        // marked [RPC] exactly.
        netView.RPC("ReceiveVideoDimension", RPCMode.Others, monitor.GetVideoDimension());
    }
    [RPC]
    public void ReceiveVideoDimension(Vector3 dimension){
        monitor.SetVideoDimension(dimension);
    }
    // For the server
    public void SendAudio(byte[] opusBytes){
        netView.RPC("ReceiveAudioOpus", RPCMode.Others, opusBytes);
    }
    public void SendAudio(float[] samples){
        byte[] bytesOfSamples = Serialize(samples);
        netView.RPC("ReceiveAudio", RPCMode.Others, bytesOfSamples);
    }
    /// <summary>
    /// Writes the samples into the playback ring at the play head. AudioManager counts only Opus
    /// frames, so they are heard while its playback runs.
    /// </summary>
    [RPC]
    public void ReceiveAudio(byte[] ba){
        AudioSource output = monitor.transform.Find("AudioManager").GetComponent<AudioSource>();
        // Deserialize<float[]> admits only float[] and float in the stream, so any other payload
        // throws a SerializationException instead of producing samples.
        output.clip.SetData(Deserialize<float[]>(ba), output.timeSamples);
    }
    [RPC]
    public void ReceiveAudioOpus(byte[] ba){
        monitor.AddOpusBytesToAudioBuffer(ba);
    }
    // For the server
    public void SendVideo(byte[] ba){
        netView.RPC("ReceiveVideo", RPCMode.Others, ba);
    }
    [RPC]
    public void ReceiveVideo(byte[] ba){
        monitor.SetVideoFrame(ba);
    }
    public void SendSensitivityKnobPosToClients(int pos){
        netView.RPC("ReceiveSensitivityKnobPos", RPCMode.Others, pos);
    }
    public void SendSensitivityKnobPosToServer(int pos){
        // This is the same RPC as in SendSensitivityKnobPosToClients, but it targets only the
        // server, so a client can send its knob position upward.
        netView.RPC("ReceiveSensitivityKnobPos", RPCMode.Server, pos);
    }
    [RPC]
    public void ReceiveSensitivityKnobPos(int pos){
        monitor.ReceiveSensitivityKnobPos(pos);
    }
    [RPC]
    public void ReceiveContinueVideoOnClients(){
        monitor.ReceiveContinueVideoOnClients();
    }
    [RPC]
    public void ReceiveContinueVideoOnServer(){
        monitor.ReceiveContinueVideoOnServer();
    }
    [RPC]
    public void ReceivePauseVideoOnClients(){
        monitor.ReceivePauseVideoOnClients();
    }
    [RPC]
    public void ReceiveBatteryRecordingState(int s){
        // The lamp state travels as an int and is cast back to Lamp.State. An int with no matching
        // member still casts without error.
        monitor.SetBatteryRecordingLamp((Lamp.State)s);
    }
    [RPC]
    public void ReceiveTrialTimerEnded(){
        monitor.ReceiveTrialTimerEnded();
    }
    public void SendBatteryRecordingState(int s){
        netView.RPC("ReceiveBatteryRecordingState", RPCMode.Others, s);
    }
    public void SendContinueVideoToServer(){
        netView.RPC("ReceiveContinueVideoOnServer", RPCMode.Server);
    }
    public void SendContinueVideoToClients(){
        netView.RPC("ReceiveContinueVideoOnClients", RPCMode.Others);
    }
    public void SendPauseVideoToClients(){
        netView.RPC("ReceivePauseVideoOnClients", RPCMode.Others);
    }
    public void SendTrialTimerEnded(){
        // Stuur bericht naar server
        netView.RPC("ReceiveTrialTimerEnded", RPCMode.Others);
    }
    private byte[] ToByteArray(float[] fa){
        // Four bytes per float: 3 floats give a 12-byte array, copied raw in the machine's byte
        // order.
        byte[] bytes = new byte[fa.Length * 4];
        Buffer.BlockCopy(fa,0,bytes,0,bytes.Length);
        return bytes;
    }
    private float[] ToFloatArray(byte[] ba){
        // A 12-byte array gives 3 floats, read back in the machine's byte order.
        float[] floats = new float[ba.Length / 4];
        Buffer.BlockCopy(ba,0,floats,0,ba.Length);
        return floats;
    }
    public static byte[] Serialize(System.Object toSerialize){
        BinaryFormatter serializer = new BinaryFormatter();
        MemoryStream memStream = new MemoryStream();
        serializer.Serialize(memStream,toSerialize);
        // ToArray returns only the bytes written so far, not the whole internal buffer.
        return memStream.ToArray();
    }

    public static T Deserialize<T>(byte[] toDeserialize)
    {
        BinaryFormatter serializer = new BinaryFormatter();
        // The binder is set before deserializing, so every type named in the stream passes through
        // BindToType.
        serializer.Binder = new AllowedTypeBinder(typeof(T));
        MemoryStream memStream = new MemoryStream(toDeserialize);
        return (T) serializer.Deserialize(memStream);
    }

    // Only lets the expected type (and its element type) be deserialized
    private sealed class AllowedTypeBinder : SerializationBinder {
        private readonly Type allowedType;
        public AllowedTypeBinder(Type t){
            allowedType = t;
        }
        public override Type BindToType(string assemblyName, string typeName){
            // The type is resolved from its assembly-qualified name. If it cannot be resolved,
            // GetType returns null and the method falls through to the exception.
            Type t = Type.GetType(typeName + ", " + assemblyName);
            // For T = float[], GetElementType gives float, so both the array and its element type
            // pass. For a non-array T it returns null, and only T itself is accepted.
            if(t != null && (t == allowedType || t == allowedType.GetElementType())){
                return t;
            }
            throw new SerializationException("Type not allowed: " + typeName);
        }
    }

}
