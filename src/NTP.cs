/*
 * Keeps a clock offset between this device's UTC time and an NTP server so the game can read
 * server-corrected time. On Awake it restores the last sync time and offset from PlayerPrefs, then
 * starts a coroutine that resolves the server, connects a UDP socket, sends one request and waits
 * for one reply. The socket work runs through Begin/End callbacks that only set static flags and
 * fields. The coroutine polls those flags once per frame, moving through connect, send and receive
 * in that order. A successful reply updates the offset and last sync time, and these are written
 * back to PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;

public class NTP : MonoBehaviour
{
    /// <summary>
    /// Standard NTP server port.
    /// </summary>
    private const int port = 123;
    // An attempt with no reply within this time ends without a sync.
    private static readonly TimeSpan replyTimeout = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Local UTC time when the send completed; the round-trip estimate and the reply timeout are
    /// both measured from it.
    /// </summary>
    private static DateTime request;
    private static DateTime received;
    /// <summary>
    /// Server time decoded from the last reply; it is persisted as the last sync time.
    /// </summary>
    private static DateTime lastNTP;
    /// <summary>
    /// Server time minus local time; UTCNow adds it to the local clock.
    /// </summary>
    private static TimeSpan delta;

    /// <summary>
    /// These flags are set from socket callbacks, which may run on other threads, and are polled by
    /// the StartClient coroutine.
    /// </summary>
    private static bool connectDone;
    private static bool sendDone;
    private static bool receiveDone;
    // Set by a socket call that failed; the attempt then ends without a sync.
    private static bool failed;

    /// <summary>
    /// Non-null only while an attempt is in progress; CloseClient resets it to null.
    /// </summary>
    private static Socket client = null;

    /// <summary>
    /// Calls to this method are removed at compile time unless DEBUG_LOGGING is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_LOGGING")]
    private static void LocalLog(string log)
    {
        Debug.Log(log);
    }

    private void Awake()
    {
        // On first launch there is no stored value, so the current local time is recorded as the
        // last sync.
        if (PlayerPrefs.HasKey("NTP_UTC"))
        {
            long stored;
            if (long.TryParse(PlayerPrefs.GetString("NTP_UTC"), out stored))
                lastNTP = DateTime.FromBinary(stored);
        }
        else
        {
            lastNTP = DateTime.UtcNow;
        }

        // If the key is missing or cannot be parsed, delta keeps its current value.
        long storedDelta;
        if (PlayerPrefs.HasKey("NTP_Delta") && long.TryParse(PlayerPrefs.GetString("NTP_Delta"), out storedDelta))
            delta = TimeSpan.FromTicks(storedDelta);

        // Writes the values back so both keys exist even before any sync succeeds.
        SaveState();
        StartCoroutine(StartClient());
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus && client == null)
            StartCoroutine(StartClient());
    }

    public static DateTime UTCNow
    {
        // If the local clock is 10:00:00 and delta is +5 s, this returns 10:00:05.
        get { return DateTime.UtcNow + delta; }
    }

    public static DateTime UTCLastSync
    {
        get { return lastNTP; }
    }

    private static void SaveState()
    {
        // The values are stored as strings because PlayerPrefs has no long setter.
        PlayerPrefs.SetString("NTP_UTC", lastNTP.ToBinary().ToString());
        PlayerPrefs.SetString("NTP_Delta", delta.Ticks.ToString());
    }

    private static void CloseClient()
    {
        // Does nothing if no attempt is open. Once client is null, OnApplicationPause can start
        // another attempt.
        if (client == null)
            return;
        if (client.Connected)
            client.Shutdown(SocketShutdown.Both);
        client.Close();
        client = null;
    }

    private IEnumerator StartClient()
    {
        // Clears the flags, because a previous attempt may have left them set.
        connectDone = false;
        sendDone = false;
        receiveDone = false;
        failed = false;

        // resolve the time server and open a UDP connection
        try
        {
            IPHostEntry hostInfo = Dns.GetHostEntry("pool.ntp.org");
            // Only the first resolved address is tried.
            IPAddress address = hostInfo.AddressList[0];
            IPEndPoint remoteEP = new IPEndPoint(address, port);

            client = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
        }
        catch (Exception)
        {
            CloseClient();
            yield break;
        }

        // Yields one frame at a time until the connect callback reports success or failure.
        while (!connectDone && !failed)
            yield return null;
        if (failed)
        {
            CloseClient();
            yield break;
        }

        // client request: leap indicator 0, version 4, mode 3
        try
        {
            byte[] packet = new byte[48];
            packet[0] = 0x23;
            Send(client, packet);
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            CloseClient();
            yield break;
        }

        while (!sendDone && !failed)
            yield return null;
        if (failed)
        {
            CloseClient();
            yield break;
        }

        try
        {
            Receive(client);
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            CloseClient();
            yield break;
        }

        // Gives up once replyTimeout has passed since the send completed.
        while (!receiveDone && !failed && DateTime.UtcNow - request < replyTimeout)
            yield return null;

        CloseClient();
        // The callback has already changed lastNTP and delta in memory; they are persisted only on
        // success.
        if (receiveDone)
            SaveState();
    }

    private static void ConnectCallback(IAsyncResult ar)
    {
        try
        {
            Socket socket = (Socket)ar.AsyncState;
            socket.EndConnect(ar);
            connectDone = true;
        }
        catch (Exception)
        {
            failed = true;
        }
    }

    private static void Receive(Socket client)
    {
        try
        {
            StateObject state = new StateObject();
            state.workSocket = client;
            client.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
        }
        catch (Exception)
        {
            failed = true;
        }
    }

    private static void ReceiveCallback(IAsyncResult ar)
    {
        try
        {
            StateObject state = (StateObject)ar.AsyncState;
            Socket socket = state.workSocket;
            socket.EndReceive(ar);

            // transmit timestamp: seconds at offset 40, fraction at offset 44, big-endian
            byte[] secondsBytes = new byte[4];
            secondsBytes[0] = state.buffer[43];
            secondsBytes[1] = state.buffer[42];
            secondsBytes[2] = state.buffer[41];
            secondsBytes[3] = state.buffer[40];

            byte[] fractionBytes = new byte[4];
            fractionBytes[0] = state.buffer[47];
            fractionBytes[1] = state.buffer[46];
            fractionBytes[2] = state.buffer[45];
            fractionBytes[3] = state.buffer[44];

            ulong seconds = BitConverter.ToUInt32(secondsBytes, 0);
            ulong fraction = BitConverter.ToUInt32(fractionBytes, 0);
            // The fraction is in units of 1/2^32 s. For example, a fraction of 0x80000000 gives
            // 2147483648·1000/4294967296 = 500 ms.
            long milliseconds = (long)seconds * 1000L + (long)(fraction * 1000UL / 0x100000000UL);

            // NTP timestamps count from 1900-01-01.
            lastNTP = new DateTime(1900, 1, 1);
            lastNTP += TimeSpan.FromTicks(milliseconds * TimeSpan.TicksPerMillisecond);

            DateTime now = DateTime.UtcNow;
            TimeSpan roundTrip = now - request;
            // Assumes the reply was stamped halfway through the round trip. With a send at
            // 10:00:00.000, a receive at 10:00:00.200 and a server time of 10:00:05.100, the
            // midpoint is 10:00:00.100, so delta = +5 s.
            DateTime midpoint = request + TimeSpan.FromTicks(roundTrip.Ticks / 2);
            delta = lastNTP - midpoint;

            receiveDone = true;
        }
        catch (Exception)
        {
            failed = true;
        }
    }

    private static void Send(Socket client, byte[] byteData)
    {
        client.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(SendCallback), client);
    }

    private static void SendCallback(IAsyncResult ar)
    {
        try
        {
            Socket socket = (Socket)ar.AsyncState;
            socket.EndSend(ar);
            request = DateTime.UtcNow;
            sendDone = true;
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            failed = true;
        }
    }

    /// <summary>
    /// Carries the socket and receive buffer through BeginReceive to ReceiveCallback. It is sized
    /// to a 48-byte NTP packet.
    /// </summary>
    public class StateObject
    {
        public const int BufferSize = 48;
        public Socket workSocket;
        public byte[] buffer = new byte[BufferSize];
    }
}
