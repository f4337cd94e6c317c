using UnityEngine;
using System.Net.Sockets;
using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace PriteRen
{
	/// <summary>
	/// Async TCP transport with optional TLS. Socket callbacks run on thread-pool threads and only
	/// set flags, and Update, called from the main thread, raises the events.
	/// </summary>
	public class LanritroXMPPSocket
	{
		// Note: We ant to be async, because we do have to read a decent amount from the server and don't want main thread blocking
		// initially.
		Socket socket;
		int incomingSize = 8192;
		byte[] incomingBuffer = new byte[8192];
		bool notifyConnect, notifyAbort;
		Stream socketStream;
		SslStream sslStream;

		string host;
		bool reading;

		protected static readonly bool bAllowPrint = true;
		protected static void print(string str)
		{
			if (bAllowPrint)
				UnityEngine.MonoBehaviour.print("LanritroXMPPSocket " + str);
		}

		public delegate void OnConnectDelegate(LanritroXMPPSocket socket);
		public event OnConnectDelegate OnConnect;

		public delegate void OnConnectionAbortDelegate(LanritroXMPPSocket socket);
		public event OnConnectionAbortDelegate OnAbort;

		public delegate void OnDataReceivedDelegate(byte[] data, int count, LanritroXMPPSocket socket);
		public event OnDataReceivedDelegate OnDataReceived;

		// ========== Members

		public enum eConnectionState
		{
			NONE,
			RESOLVINGDNS,
			CONNECTING,
			CONNECTED,
			TLS,
			FAILED,
			DISCONNECTED
		}
		public eConnectionState state { get; protected set; }
		public bool CanConnect
		{
			get
			{
				return (state == eConnectionState.NONE || state == eConnectionState.FAILED || state == eConnectionState.DISCONNECTED);
			}
		}

		// Whether we should be doing TLS
		public bool TLSReady { get; protected set; }
		public void Update()
		{
			// We notify on main thread because we interact with unity events and objects
			if (notifyConnect)
			{
				notifyConnect = false;

				// The stream is created here rather than in the connect callback, so Send and
				// StartReading must not be used before the OnConnect event fires.
				socketStream = new NetworkStream(socket);
				if (OnConnect != null)
					OnConnect(this);
			}

			if (notifyAbort)
			{
				notifyAbort = false;
				if (OnAbort != null)
					OnAbort(this);
			}
		}

		// Port 5222 (plaintext) or 5223 (direct tls) expected.
		public void ConnectAsync(string connectHost, int port)
		{
			TLSReady = false;

			host = connectHost;
			reading = false;

			if (!CanConnect)
			{
				print("ConnectAsync: Improper state");
				throw new Exception("ConnectAsync: Improper state " + state.ToString());
			}

			state = eConnectionState.CONNECTING;

			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// The state stays CONNECTING until a later step. A failed connect sets FAILED but
			// raises no event, so callers must poll state.
			socket.BeginConnect(host, port, new AsyncCallback(this.OnRequestCallback), this);
		}

		// Assumes state is CONNECTING
		void OnRequestCallback(IAsyncResult ar)
		{
			try
			{
				socket.EndConnect(ar);
			}
			catch (Exception e)
			{
				print("OnRequestCallback: EndConnect threw " + e.Message);
				state = eConnectionState.FAILED;
				return;
			}

			// If we're here we're connected.
			if (OnConnect != null)
				notifyConnect = true;
		}

		// Kick off the reading of the stored socket - we want to wait until the first set of data is finished being built to handle it
		public void StartReading()
		{
			// Only one read is outstanding at a time. reading is cleared after each chunk is
			// delivered, so the owner must call StartReading again for the next chunk.
			if (state == eConnectionState.TLS || reading)
				return;

			// TLS forbidden
			reading = true;
			socketStream.BeginRead(incomingBuffer, 0, incomingSize, new AsyncCallback(this.OnReceive), this);
		}

		// SendState is used to figure out when we should really have finished sending the bytes. It's basically an offset + a total count
		// that we compare against to see if we're done sending.
		class SendState
		{
			public Socket socket;
			public int size;
			public int lastOffset;
			public SendState(Socket sck, int sz, int lastOff) { socket = sck; size = sz; lastOffset = lastOff; }
		}

		public void Send(byte[] bytes)
		{
			try
			{
				// Given that we use the same thread to receive, we probably don't even need this begin/end business...
				socketStream.BeginWrite(bytes, 0, bytes.Length, new AsyncCallback(this.OnSend), new SendState(socket, bytes.Length, 0));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				if (e is System.IO.IOException)
				{
					AbortConnection();
				}
			}
		}

		public void Close()
		{
			print("Closing socket");
			// Close the stream first
			if (socketStream != null)
				socketStream.Close();

			socketStream = null;

			if (socket != null) 
				socket.Close();

			socket = null;
			state = eConnectionState.NONE;
		}

		void OnReceive(IAsyncResult ar)
		{
			if (socketStream == null)
			{
				print("ss is null");
				return;
			}
			// EndReceive may fail because we closed the connection
			int bytesRead = 0;
			try
			{
				bytesRead = (int)socketStream.EndRead(ar);
			}
			catch (Exception e)
			{
				print("Caught exception in OnReceive");
				Debug.LogException(e);
			}

			// Zero bytes means the peer closed the connection, and a failed EndRead also leaves
			// zero, so both paths end in abort.
			if (bytesRead <= 0)
			{
				// No more bytes to read.
				// We can't process the data here because it's technically on the async thread.
				print("OnReceive abort");
				AbortConnection();
				return;
			}

			if (state == eConnectionState.TLS)
				print("Unexpected OnReceive during TLS processing");
			else if (OnDataReceived != null)
				OnDataReceived(incomingBuffer, bytesRead, this);

			reading = false;
		}

		void OnSend(IAsyncResult ar)
		{
			// The streams are just handling our buffer of bytes, so they'll work out if we send it all fine
			socketStream.EndWrite(ar);
		}

		void AbortConnection()
		{
			MonoBehaviour.print ("Connection abort");

			state = eConnectionState.DISCONNECTED;

			if (OnAbort != null)
				notifyAbort = true;
		}


		public void BeginTLS()
		{
			state = eConnectionState.TLS;

			// For TLS, wrap e stream in an SSLStream
			socketStream = sslStream = new SslStream(socketStream, false, new RemoteCertificateValidationCallback(OnValidateServerCertificate));

			try
			{
				print("Performing auth with " + host);
				// This is a synchronous handshake that blocks the calling thread until it
				// completes or fails.
				sslStream.AuthenticateAsClient(host);
			}
			catch (Exception e)
			{
				print("BeginTLS exception: " + e.Message);
				state = eConnectionState.FAILED;
				throw e;
			}

			// And re-establish online status
			state = eConnectionState.CONNECTED;
			TLSReady = true;
		}

		// A weird case - the server says we don't have to do TLS. We send a presence packet now.
		public void SkipTLS()
		{
			state = eConnectionState.CONNECTED;
		}

		bool OnValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			print("OVSC");
			// If there are no errors, allow this certificate
			if (sslPolicyErrors == SslPolicyErrors.None)
				return true;
			
			// Chain errors are rejected even when a name mismatch is also present.
			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
			{
				print("RemoteCertificateChainErrors");
				return false;
			}

			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
			{
				print("RemoteCertificateNameMismatch");
				
				// A name mismatch is accepted only for this one host. Any other mismatched host
				// falls through and is rejected.
				if (host == "chat.test-server.example")
					return true;
			}

			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
			{
				print("RemoteCertificateNotAvailable");
				return false;
			}
			return false;
		}
	}
}
