// Stand-in for Valheim's networking: the server and each player are processes linked over TCP on this
// machine; a call travels as a line of text and is delivered on the main thread, in the frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class ZPackage
{
    private readonly MemoryStream m_stream;

    public ZPackage() { m_stream = new MemoryStream(); }

    public ZPackage(byte[] data) { m_stream = new MemoryStream(data); }

    public void Write(string data) => new BinaryWriter(m_stream).Write(data);
    public void Write(int data) => new BinaryWriter(m_stream).Write(data);
    public string ReadString() => new BinaryReader(m_stream).ReadString();
    public int ReadInt() => new BinaryReader(m_stream).ReadInt32();
    public byte[] GetArray() => m_stream.ToArray();
}

public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;

    private readonly Dictionary<string, Action<long, ZPackage>> m_functions = new Dictionary<string, Action<long, ZPackage>>();

    // The server is peer 1; the players on it are numbered from 2 as they join.
    public long GetServerPeerID() => 1L;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (sender, package) => f(sender, (T)(object)package);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
        => ZNet.instance.Send(targetPeerID, methodName + " " + Convert.ToBase64String(((ZPackage)parameters[0]).GetArray()));

    internal void Receive(long sender, string line)
    {
        string[] call = line.Split(' ');
        if (m_functions.TryGetValue(call[0], out Action<long, ZPackage> f)) { f(sender, new ZPackage(Convert.FromBase64String(call[1]))); }
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private TcpListener m_listener;
    // By peer id: each player's link on the server, the server's on a player.
    private readonly ConcurrentDictionary<long, StreamWriter> m_peers = new ConcurrentDictionary<long, StreamWriter>();
    private readonly ConcurrentQueue<Action> m_received = new ConcurrentQueue<Action>();

    public bool IsServer() => m_listener != null;

    // The host's part, as are Connect and Shutdown.
    // Port 0 takes a free one; the port is returned.
    public static int StartServer(int port)
    {
        Start().m_listener = new TcpListener(IPAddress.Loopback, port);
        instance.m_listener.Start();
        new Thread(instance.Accept) { IsBackground = true }.Start();
        return ((IPEndPoint)instance.m_listener.LocalEndpoint).Port;
    }

    public static void Connect(string host, int port) => Start().Link(1L, new TcpClient(host, port));

    private static ZNet Start()
    {
        instance = new GameObject("ZNet").AddComponent<ZNet>();
        ZRoutedRpc.instance = new ZRoutedRpc();
        return instance;
    }

    public void Shutdown()
    {
        m_listener?.Stop();
        foreach (StreamWriter peer in m_peers.Values) { peer.Close(); }
        gameObject.SetActive(false);
        instance = null;
        ZRoutedRpc.instance = null;
    }

    internal void Send(long target, string line)
    {
        foreach (var peer in m_peers)
        {
            if (target == ZRoutedRpc.Everybody || target == peer.Key) { peer.Value.WriteLine(line); }
        }
    }

    private void Update()
    {
        while (m_received.TryDequeue(out Action call)) { call(); }
    }

    private void Accept()
    {
        try { for (long peer = 2; ; peer++) { Link(peer, m_listener.AcceptTcpClient()); } }
        catch (Exception) { }
    }

    private void Link(long peer, TcpClient client)
    {
        m_peers[peer] = new StreamWriter(client.GetStream()) { AutoFlush = true };
        new Thread(() =>
        {
            var reader = new StreamReader(client.GetStream());
            try { for (string line; (line = reader.ReadLine()) != null;) { string call = line; m_received.Enqueue(() => ZRoutedRpc.instance.Receive(peer, call)); } }
            catch (Exception) { }
            m_peers.TryRemove(peer, out _);
        }) { IsBackground = true }.Start();
    }
}
