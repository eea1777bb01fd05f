using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;

using UnityEngine;

public class RemoteServerSession
{
#if UNITY_IOS
	public static uint MAX_SEND_MESSAGE = 32768;
	public static uint MAX_RECV_MESSAGE = 32768;
#else
	public static uint MAX_SEND_MESSAGE = 32768;
	public static uint MAX_RECV_MESSAGE = 32768;
#endif

	public static float PING_INTERVAL = 10.0f;
	public static uint MAX_MISSED_PINGS = 4;

	public static string sm_sVersion = "1.0";
	public static string sm_sRevision = "0";
	public static string sm_sDataRevision = "0";
	public static string sm_sLocale = "English";

	public delegate void SessionMessage(Message a_Message);
	public delegate void SessionReady();
	public delegate void SessionClosed();

	private SessionMessage m_dSessionMessage = null;
	private SessionClosed m_dSessionClosed = null;
	private SessionReady m_dSessionReady = null;

	private Socket m_Socket = null;
    private bool m_bLittleEndian = true;

	private ushort m_nLocalSID = 0;
	private uint m_nLocalTimeSecs = 0;
	private int m_nLocalTimeMs = 0;

	private ushort m_nRemoteSID = 0;
	private uint m_nRemoteTimeSecs = 0;
	private int m_nRemoteTimeMs = 0;

	private bool m_bSessionEstablished = false;

	private uint m_nPingTime = 0;
	private float m_fLastPingTime = 0.0f;
	private bool m_bPingSent = false;

	public static ulong sm_nMachineID = 0;

	private BinaryBuffer m_IncomingBuffer = null;

	public static uint sm_nMissedPings = 0;

	public class Message
	{
		public byte[] m_Data = null;
		public byte[] m_ControlData = null;

		public byte m_nType = 0;

		public bool m_bControl = false;

		public ushort m_nSID = 0;
		public ushort m_nDestID = 0;
		public ushort m_nSourceID = 0;

		public Message()
		{
		}

		public uint HeaderSize()
		{
			if (m_nSourceID == 0 && m_nDestID == 0)
			{
				return 4;
			}
		
			return 8;
		}

		public void WriteHeader(BinaryBuffer a_Buffer)
		{
			if (m_nSourceID == 0 && m_nDestID == 0)
			{
				if (m_nSID == 0)
				{
					a_Buffer.Write((byte)(((m_bControl) ? 1 : 0) | 0));
					a_Buffer.Write(m_nType);
					a_Buffer.Write((ushort)0);
				}
				else
				{
					a_Buffer.Write((byte)(((m_bControl) ? 1 : 0) | (((byte)Version.VERS_1) << 1)));
					a_Buffer.Write(m_nType);
					a_Buffer.Write(m_nSID);
				}
			}
			else
			{
				a_Buffer.Write((byte)(((m_bControl) ? 1 : 0) | (((byte)Version.VERS_2) << 1)));
				a_Buffer.Write(m_nType);
				a_Buffer.Write(m_nSID);
				a_Buffer.Write(m_nDestID);
				a_Buffer.Write(m_nSourceID);
			}
		}

		public void ReadHeader(BinaryBuffer a_Buffer)
		{
			byte nFlag = a_Buffer.ReadByte();

			byte nVersion = (byte)((nFlag >> 1) & 0x7);
			m_bControl = ((nFlag & 1) == 0) ? false : true;

			switch (nVersion)
			{
				case (byte)Version.VERS_0:
				{
					m_nType = a_Buffer.ReadByte();

					a_Buffer.ReadUInt16();
					
					break;
				}
				case (byte)Version.VERS_1:
				{
					m_nType = a_Buffer.ReadByte();
					m_nSID = a_Buffer.ReadUInt16();
					
					break;
				}
				case (byte)Version.VERS_2:
				{
					m_nType = a_Buffer.ReadByte();
					m_nSID = a_Buffer.ReadUInt16();
					m_nDestID = a_Buffer.ReadUInt16();
					m_nSourceID = a_Buffer.ReadUInt16();
					
					break;
				}
				default:
				{
					throw new Exception("Unknown version in message header.");
				}
			}
		}

		private enum Version
		{
			VERS_0,
			VERS_1,
			VERS_2
		}
	}

	public enum MessageTypes
	{
		NegotiateStartMsg,
		SidMsg,
		SidAckMsg,
		PingMsg,
		PingReplyMsg,
		NegotiateDoneMsg,
		SessionInfoMsg,
		TimeSyncMsg
	}

	public RemoteServerSession()
	{
	}

	public bool Connect(string a_sHost, ushort a_nPort, SessionMessage a_dSessionMessage, SessionReady a_dSessionReady, SessionClosed a_dSessionClosed)
	{
		if (m_Socket != null)
		{
			Close();
		}

		m_dSessionMessage = a_dSessionMessage;
		m_dSessionReady = a_dSessionReady;
		m_dSessionClosed = a_dSessionClosed;

		m_Socket = ConnectSocket(a_sHost, a_nPort);
        
        if (m_Socket == null)
        {
			if (m_dSessionClosed != null)
			{
				m_dSessionClosed();
			}

            return false;
        }

		m_nLocalSID++;
		
		TimeSpan oEpoch = DateTime.UtcNow - new DateTime(1970, 01, 01);

		m_nLocalTimeSecs = (uint)oEpoch.TotalSeconds;
		m_nLocalTimeMs = oEpoch.Milliseconds;

		return true;
	}

	public bool Update()
	{
		if (m_Socket != null)
		{
			UpdateSocket();
		}
	
		return (m_Socket != null);
	}
	
	public bool Close()
	{
		if (m_Socket == null)
		{
			return false;
		}
		
		m_Socket.Close();
		m_Socket = null;

		m_bSessionEstablished = false;
	
		if (m_IncomingBuffer != null)
		{
			m_IncomingBuffer.Clear();
		}

		if (m_dSessionClosed != null)
		{
			m_dSessionClosed();
		}

		return true;
	}
	
	public bool IsConnected()
	{
		return ((m_Socket != null) && m_Socket.Connected);
	}
	
	public bool IsSessionReady()
	{
		return m_bSessionEstablished;
	}
	
	public Message CreateMessage(uint a_nDataLength = 0)
	{
		Message oMsg = new Message();

		if (a_nDataLength > 0)
		{
			oMsg.m_Data = new byte[a_nDataLength];
		}

		return oMsg;
	}

	public Message CreateControlMessage(MessageTypes a_eType)
	{
		Message oMsg = new Message();

		oMsg.m_bControl = true;
		oMsg.m_nType = (byte)a_eType;

		return oMsg;
	}

	public Message CreateControlMessage(MessageTypes a_eType, byte[] a_Data)
	{
		Message oMsg = CreateControlMessage(a_eType);

		oMsg.m_ControlData = a_Data;

		return oMsg;
	}

	public void Send(Message a_Message, bool a_bUDP = false)
	{
		if (m_Socket != null)
		{
			Send(ToBinary(a_Message), a_bUDP);
		}
	}

	public void Send(BinaryBuffer a_Buffer, bool a_bUDP = false)
	{
		if (a_bUDP)
		{
			a_bUDP = false;
		}

		if ( m_Socket != null ) 
		{
			bool bFailed = false;
		
			try
			{
				if ((uint)m_Socket.Send(a_Buffer.GetInternalBuffer(), (int)a_Buffer.GetSize(), 0) != a_Buffer.GetSize())
				{
					bFailed = true;
				}
			}
			catch (SocketException)
			{
                bFailed = true;
			}

			if (bFailed)
			{
				Close();
			}
		}
	}

	public void SendPing()
	{
		if (m_Socket == null || !m_Socket.Connected)
		{
			return;
		}
	
		if (m_bPingSent)
		{
			sm_nMissedPings++;
		
			if (sm_nMissedPings >= MAX_MISSED_PINGS)
			{
				Close();
				return;
			}
		}
	
		TimeSpan oEpoch = DateTime.UtcNow - new DateTime(1970, 01, 01);
	
		BinaryBuffer oBuffer = new BinaryBuffer(m_bLittleEndian, 32);

		oBuffer.Write(m_nLocalSID);
		oBuffer.Write((uint)oEpoch.TotalMilliseconds);
	
		oBuffer.SeekStart();
	
		Send(CreateControlMessage(MessageTypes.PingMsg, oBuffer.GetBuffer(false)));
	
		m_bPingSent = true;
	}

	public uint GetPingTime()
	{
		return m_nPingTime;
	}

	public ushort GetRemoteSid()
	{
		return m_nRemoteSID;
	}
	
	public uint GetRemoteSecs()
	{
		return m_nRemoteTimeSecs;
	}

	public int GetRemoteTimeMs()
	{
		return m_nRemoteTimeMs;
	}

	private void UpdateSocket()
	{
		if (m_Socket.Available > 0)
		{
			if (m_IncomingBuffer == null)
			{
				m_IncomingBuffer = new BinaryBuffer(m_bLittleEndian, MAX_RECV_MESSAGE);
			}
        
            int nRemain = Math.Min(m_Socket.Available, (int)m_IncomingBuffer.GetAvailable());
        
            if (nRemain > 0)
            {
                byte[] nBytes = new byte[nRemain];
                
                int nRead = m_Socket.Receive(nBytes, 0, nRemain, 0);
                
                if (nRead > 0)
                {
					m_IncomingBuffer.SeekEnd();
						
					m_IncomingBuffer.WriteBytes(nBytes, nRead);

					Message oMsg;
						
					while ((oMsg = FromBinary(m_IncomingBuffer)) != null)
					{
						if (m_dSessionMessage != null)
						{
							m_dSessionMessage(oMsg);
						}
					}
                }
            }
		}
		else if (!m_Socket.Connected)
		{
			Close();
		}
		
		if (m_Socket != null && m_Socket.Connected && IsSessionReady() && Time.time > m_fLastPingTime + PING_INTERVAL)
		{
			m_fLastPingTime = Time.time;
		
			SendPing();
		}
	}

	private static Socket ConnectSocket(string server, int port)
	{
		IPHostEntry hostEntry = null;
		
		try
		{
			hostEntry = Dns.GetHostEntry(server);
		}
		catch (SocketException)
		{
			return null;
		}

		foreach(IPAddress address in hostEntry.AddressList)
		{
            try
            {
                IPEndPoint ipe = new IPEndPoint(address, port);

                Socket tempSocket = new Socket(ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                tempSocket.Connect(ipe);

                if (tempSocket.Connected)
                {
					sm_nMissedPings = 0;
					
                    return tempSocket;
                }
            }
            catch (SocketException)
            {
            }
		}

		return null;
	}
		
	private BinaryBuffer ToBinary(Message a_Msg)
	{
		BinaryBuffer oBufferPayload = new BinaryBuffer(m_bLittleEndian, MAX_SEND_MESSAGE);
		
		if (a_Msg.m_bControl)
		{
			if (a_Msg.m_ControlData != null)
			{
				oBufferPayload.WriteBytes(a_Msg.m_ControlData);
			}
		}
		else
		{
			if (a_Msg.m_Data != null)
			{
				oBufferPayload.WriteBytes(a_Msg.m_Data);
			}
		}

		BinaryBuffer oBufferHeader = new BinaryBuffer(m_bLittleEndian, MAX_SEND_MESSAGE);
				
		if (m_bSessionEstablished)
		{
			a_Msg.m_nSID = m_nRemoteSID;
		}

		uint nTotalSize = oBufferPayload.GetSize() + a_Msg.HeaderSize();

		if (nTotalSize < 32768)
		{
			oBufferHeader.Write((byte)0x0D);
			oBufferHeader.Write((byte)0xF0);
			oBufferHeader.Write((ushort)nTotalSize);
			
			a_Msg.WriteHeader(oBufferHeader);
			
			oBufferHeader.WriteBinary(oBufferPayload);
		}
		else
		{
			oBufferHeader.Write((byte)0x0D);
			oBufferHeader.Write((byte)0xF0);
			oBufferHeader.Write((ushort)(1 << 15));
			oBufferHeader.Write(nTotalSize);
				
			a_Msg.WriteHeader(oBufferHeader);
				
			oBufferHeader.WriteBinary(oBufferPayload);
		}

		return oBufferHeader;
	}

	private Message FromBinary(BinaryBuffer a_Binary)
	{
		a_Binary.SeekStart();

		if (!a_Binary.CanRead(4))
		{
			// Full message not here yet, have to wait.
			
			return null;
		}
		
		ushort nMagic = a_Binary.ReadUInt16();
						
		if (nMagic != 0xF00D)
		{
			throw new Exception("Frames out of sync, magic number mismatched.");
		}

		uint nPayloadSize = a_Binary.ReadUInt16();
		
		if (nPayloadSize == (1 << 15))
		{
			if (!a_Binary.CanRead(4))
			{
				// Full message not here yet, have to wait.
				
				return null;
			}
			else
			{
				nPayloadSize = a_Binary.ReadUInt32();
			}
		}
		
		if (nPayloadSize < 4 || nPayloadSize > MAX_RECV_MESSAGE - a_Binary.GetPosition())
		{
			throw new Exception("Message size out of range.");
		}
		
		if (!a_Binary.CanRead(nPayloadSize))
		{
			// Message hasn't arrived yet.
			
			return null;
		}
		else
		{
			uint nMessageEnd = a_Binary.GetPosition() + nPayloadSize;
		
			Message oMsg = new Message();
			
			oMsg.ReadHeader(a_Binary);
			
			if (a_Binary.GetPosition() > nMessageEnd)
			{
				throw new Exception("Message header exceeds message size.");
			}
		
			if (oMsg.m_bControl)
			{
				switch ((MessageTypes)oMsg.m_nType)
				{
					case MessageTypes.NegotiateStartMsg:
					{
						if (nMessageEnd - a_Binary.GetPosition() < 14)
						{
							throw new Exception("Control message too short.");
						}

						m_nRemoteSID = a_Binary.ReadUInt16();
						a_Binary.ReadUInt32();
						m_nRemoteTimeSecs = a_Binary.ReadUInt32();
						m_nRemoteTimeMs = a_Binary.ReadInt32();

						BinaryBuffer oBuffer = new BinaryBuffer(m_bLittleEndian, 32);
					
						oBuffer.Write(m_nLocalSID);
						oBuffer.Write((uint)0);
						oBuffer.Write(m_nLocalTimeSecs);
						oBuffer.Write(m_nLocalTimeMs);
						oBuffer.Write(m_nRemoteSID);
					
						oBuffer.SeekStart();
					
						Send(CreateControlMessage(MessageTypes.NegotiateDoneMsg, oBuffer.GetBuffer(false)));

						if (!m_bSessionEstablished)
						{
							m_bSessionEstablished = true;
						
							if (m_dSessionReady != null)
							{
								m_dSessionReady();
							}
						}
					
						break;
					}
					
					case MessageTypes.PingMsg:
					{
						byte[] nPingID = a_Binary.ReadBytes(nMessageEnd - a_Binary.GetPosition());
												
						Send(CreateControlMessage(MessageTypes.PingReplyMsg, nPingID));
					
						break;
					}
					
					case MessageTypes.PingReplyMsg:
					{
						if (nMessageEnd - a_Binary.GetPosition() < 6)
						{
							throw new Exception("Control message too short.");
						}

						a_Binary.ReadUInt16();
						
						uint nSendTime = a_Binary.ReadUInt32();
						
						TimeSpan oEpoch = DateTime.UtcNow - new DateTime(1970, 01, 01);
						
						m_nPingTime = (uint)oEpoch.TotalMilliseconds - nSendTime;
						
						sm_nMissedPings = 0;

						m_bPingSent = false;
						
						break;
					}

					case MessageTypes.TimeSyncMsg:
					{
						break;
					}
				}
				
				// Skip any trailing data and realign to next message.

				a_Binary.Seek(nMessageEnd);
				
				a_Binary.Trim();
				
                if (a_Binary.CanRead(2))
                {
	                if (a_Binary.ReadUInt16() != 0xF00D)
	                {
	                    throw new Exception("Failed to trim buffer correctly!");
	                }
                }
				
				return FromBinary(a_Binary);
			}
			else
			{
				oMsg.m_Data = a_Binary.ReadBytes(nMessageEnd - a_Binary.GetPosition());
					
				a_Binary.Trim();

				return oMsg;
			}
		}
	}
}
