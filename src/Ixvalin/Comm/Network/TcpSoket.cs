namespace Ixvalin.Comm.Network {
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;


	using Ixvalin.Utils.Log;

	/// <summary>
	/// Подключение через TCP порт.
	/// </summary>
	public sealed class TcpSoket : CommunicationPort {
		private const int _BufferSize = 1600;
		private IPEndPoint _CEndPoint;
		private Thread _RecvThread;
		private Socket _Soket;

		private enum ThreadCmd { Noop, Close, Open, Reopen, Dispose };
		/// <summary>
		/// Waits until the previous command is taken by the worker thread, so commands are never
		/// lost or overwritten; blocks while one is pending, unless the worker has ended.
		/// </summary>
		private void PutCmd(ThreadCmd wop) { //Cross-thread variable put
			while (Interlocked.CompareExchange(ref _TCommand, (int)wop, (int)ThreadCmd.Noop) != (int)ThreadCmd.Noop && _RecvThread.IsAlive)
				Thread.Sleep(1);
			_TSignal.Set();
		}
		private ThreadCmd _TGetCmd() { //Cross-thread variable get
			return (ThreadCmd)Interlocked.Exchange(ref _TCommand, (int)ThreadCmd.Noop);
		}
		/// <summary>
		/// Overwrites any pending command without waiting; used by the worker itself to re-post
		/// Dispose after moving to Closing.
		/// </summary>
		private ThreadCmd _TPutCmd(ThreadCmd cmd) { //Cross-thread variable exchange
			_TSignal.Set();
			return (ThreadCmd)Interlocked.Exchange(ref _TCommand, (int)cmd);
		}

		/// <summary>
		/// Возвращает установленный адрес на Etherhub.
		/// </summary>
		public string IpAddress { get { return _CEndPoint.Address.ToString(); } }
		/// <summary>
		/// Возвращает установленный порт Etherhub.
		/// </summary>
		public int Port { get { return _CEndPoint.Port; } }

		private class SocketInfo {
			public Socket sock; //Подключенный сокет после accept
			public IAsyncResult iar; //Текущий IAsync, ожидающий получения данных 
		}

		private SocketInfo _RemoteSocket = null;
		private enum SocketState { Closed, Opening, Opened, Closing, Connecting, Listening };
		private volatile SocketState CurrentState = SocketState.Closed;
		/// <summary>
		/// Текущее состояние каждого клиента на сервере и время последнего соединения.
		/// </summary>
		public Dictionary<IPEndPoint, System.DateTime> Clients = new Dictionary<IPEndPoint, System.DateTime>();

		private AutoResetEvent _TSignal = new AutoResetEvent(false); //инициализация события
		private int _TCommand = (int)ThreadCmd.Noop;
		private byte[] _ReadBuffer = new byte[_BufferSize];

		/// <summary>
		/// Создает экземпляр класса TcpSoket.
		/// </summary>
		/// <param name="ipep">Структура для установки пары IP адрес-порт.</param>
		private TcpSoket(IPEndPoint ipep) {
			_CEndPoint = ipep;
			_RecvThread = new Thread(this._Thread);
			_RecvThread.Name = ToString();
			_RecvThread.Priority = ThreadPriority.AboveNormal;  //приоритет выше среднего у потока
			_RecvThread.Start();
		}

		/// <summary>
		/// Создает экземпляр класса TcpSoket (в режиме сервера).
		/// </summary>
		/// <param name="aPort">Порт для установки пары IP адрес-порт.</param>
		public static TcpSoket CreateServer(int aPort) {
			return new TcpSoket(new IPEndPoint(IPAddress.Any, aPort));
		}

		/// <summary>
		/// Создает экземпляр класса TcpSoket (в режиме клиента).
		/// </summary>
		/// <param name="aAddress">IP адрес для установки пары IP адрес-порт.</param>
		/// <param name="aPort">Порт для установки пары IP адрес-порт.</param>
		public static TcpSoket CreateClient(string aAddress, int aPort) {
			return new TcpSoket(new IPEndPoint(IPAddress.Parse(aAddress), aPort));
		}

		/// <summary>
		/// Освобождает все ресурсы, использованные подключением.
		/// </summary>
		public override void Dispose() {
			// Blocks until the worker thread exits; the thread only returns from Closed or Opening
			// states.
			PutCmd(ThreadCmd.Dispose);
			if (_RecvThread != null && _RecvThread.IsAlive) _RecvThread.Join();
		}

		/// <summary>
		/// Открывает подключение.
		/// </summary>
		public override void Open() {
			// Opening an open link queues Close then Open, so it reconnects; while Opening the
			// request is dropped.
			if (CurrentState == SocketState.Opened)
				PutCmd(ThreadCmd.Close);
			else if (CurrentState == SocketState.Opening) return;
			PutCmd(ThreadCmd.Open);
		}

		/// <summary>
		/// Закрывает подключение.
		/// </summary>
		public override void Close() {
			PutCmd(ThreadCmd.Close);
		}

		/// <summary>
		///  Получает массив ожидания с двумя хэндлами.
		/// </summary>
		public System.Threading.WaitHandle[] GetWaitArray() {
			lock (this) {
				// Index 0 is always the command signal, so WaitAny returning 0 means a command, 1
				// means received data.
				System.Threading.WaitHandle[] res = new System.Threading.WaitHandle[_RemoteSocket == null ? 1 : 2];
				res[0] = _TSignal;
				if (_RemoteSocket != null) res[1] = _RemoteSocket.iar.AsyncWaitHandle;
				return res;
			}
		}

		/// <summary>
		/// Отправляет данные через подключение.
		/// </summary>
		/// <param name="data">Данные для отправки.</param>
		public override void Write(byte[] data) {
			// Data written while not Opened is silently dropped and DataSent is not raised.
			if (CurrentState != SocketState.Opened) return;
			try {
				lock (this) {
					if (_RemoteSocket != null)
						_RemoteSocket.sock.Send(data, SocketFlags.None);
				}
			} catch {
				// A failed send asks the worker to reconnect instead of throwing to the caller.
				PutCmd(ThreadCmd.Reopen);
				return;
			}
			OnDataSent(data);
		}

		/// <summary>
		/// Возвращает флаг, означающий "сонтакт с порог установлен".
		/// </summary>
		/// <returns>True, если подключение с портом установлено; иначе - False.</returns>
		public override bool GetConnected() {
			return CurrentState == SocketState.Opened;
		}

		private bool Validate(NetParams netParams) {
			return true;
		}

		/// <summary>
		/// В порожденном классе устанавливает параметры подключения.
		/// </summary>
		/// <param name="Pars">Новые параметры.</param>
		public override void SetParameters(object Pars) {
		}


		/// <summary>
		/// Worker loop: one state step per pass; all socket open, accept, receive and close run
		/// here.
		/// </summary>
		private void _Thread() {
			IAsyncResult ar = null;
			while (true) {
				switch (CurrentState) {
					case SocketState.Closed:
						_TSignal.WaitOne();
						switch (_TGetCmd()) {
							case ThreadCmd.Noop: break;
							case ThreadCmd.Open: case ThreadCmd.Reopen:
								Logger.Log("Socket " + ToString() + " opening.");
								CurrentState = SocketState.Opening;
								break;
							case ThreadCmd.Close: break;
							case ThreadCmd.Dispose: return;
						}
						break;

					case SocketState.Closing:
						Logger.Log("Socket " + ToString() + " closed.");
						_TClose();
						CurrentState = SocketState.Closed;
						OnConnectedChanged();
						break;

					case SocketState.Opening:
						switch (_TGetCmd()) {
							case ThreadCmd.Noop: break;
							case ThreadCmd.Open: case ThreadCmd.Reopen: break;
							// continue skips the socket creation below so Close takes effect
							// before any connect.
							case ThreadCmd.Close: CurrentState = SocketState.Closed; continue;
							case ThreadCmd.Dispose: CurrentState = SocketState.Closed; return;
						}
						try {
							_Soket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
							_Soket.ReceiveTimeout = 1000;
							_Soket.SendTimeout = 1000;
							// Reference compare works here because IPAddress.Any is the same
							// instance the server factory passed.
							if (_CEndPoint.Address == IPAddress.Any) { //server binded on all NICs
								_Soket.Bind(_CEndPoint);
								// Backlog of one: a single remote peer is served at a time.
								_Soket.Listen(1);
								ar = _Soket.BeginAccept(null, null);
								CurrentState = SocketState.Listening;
							} else {
								ar = _Soket.BeginConnect(_CEndPoint, null, null);
								CurrentState = SocketState.Connecting;
							}
						} catch (SocketException) {
							Logger.Log("Socket " + ToString() + " open failed. Try reopen after 500ms");
							_TClose();
							// Stays in Opening, so it retries after the pause until a command
							// changes state.
							Thread.Sleep(500);
						}
						break;

					case SocketState.Connecting: //client mode
						try {
							if (WaitHandle.WaitAny(new WaitHandle[] { _TSignal, ar.AsyncWaitHandle }) == 0) {
								switch (_TGetCmd()) {
									case ThreadCmd.Noop: continue;
									case ThreadCmd.Open: case ThreadCmd.Reopen: continue;
									case ThreadCmd.Close: CurrentState = SocketState.Closing; continue;
									// Dispose is re-posted so the Closed state returns after the
									// socket is closed and the event raised.
									case ThreadCmd.Dispose: CurrentState = SocketState.Closing; _TPutCmd(ThreadCmd.Dispose); continue;
								}
							}
							_Soket.EndConnect(ar);
							Logger.Log("Socket " + ToString() + " connected.");

							lock (Clients)
								Clients[_CEndPoint] = System.DateTime.Now;

							SocketInfo remote = new SocketInfo();
							remote.sock = _Soket;
							remote.iar = _Soket.BeginReceive(_ReadBuffer, 0, _ReadBuffer.Length, SocketFlags.None, null, null);
							lock (this) {
								_RemoteSocket = remote;
							}
							CurrentState = SocketState.Opened;
							OnConnectedChanged();
						} catch (SocketException) {
							Logger.Log("Socket " + ToString() + " connect failed. Try reopen after 100ms");
							_TClose();
							CurrentState = SocketState.Opening;
							Thread.Sleep(100);
						}

						break;

					case SocketState.Listening: //server mode
						try {
							if (WaitHandle.WaitAny(new WaitHandle[] { _TSignal, ar.AsyncWaitHandle }) == 0) {
								switch (_TGetCmd()) {
									case ThreadCmd.Noop: continue;
									case ThreadCmd.Open: continue;
									// Reopen rebuilds the listening socket; the short sleep spaces
									// repeated attempts.
									case ThreadCmd.Reopen: _TClose(); CurrentState = SocketState.Opening; Thread.Sleep(50); continue;
									case ThreadCmd.Close: CurrentState = SocketState.Closing; continue;
									case ThreadCmd.Dispose: CurrentState = SocketState.Closing; _TPutCmd(ThreadCmd.Dispose); continue;
								}
							}
							SocketInfo remote = new SocketInfo();
							remote.sock = _Soket.EndAccept(ar);
							Logger.Log("Socket " + ToString() + " connected client " + ((IPEndPoint)remote.sock.RemoteEndPoint).ToString());

							lock (Clients)
								Clients[(IPEndPoint)remote.sock.RemoteEndPoint] = System.DateTime.Now;

							remote.iar = remote.sock.BeginReceive(_ReadBuffer, 0, _ReadBuffer.Length, SocketFlags.None, null, null);
							lock (this) {
								_RemoteSocket = remote;
							}
							CurrentState = SocketState.Opened;
							OnConnectedChanged();
						} catch (SocketException) {
							Logger.Log("Socket " + ToString() + " connect failed. Try reopen after 100ms");
							_TClose();
							CurrentState = SocketState.Opening;
							Thread.Sleep(100);
						}
						break;

					case SocketState.Opened:
						// Wakes on either a command or completion of the pending receive.
						int sw = WaitHandle.WaitAny(this.GetWaitArray());
						if (sw == 0) {
							switch (_TGetCmd()) {
								case ThreadCmd.Noop: continue;
								case ThreadCmd.Open: continue;
								case ThreadCmd.Close: CurrentState = SocketState.Closing; continue;
								case ThreadCmd.Dispose: CurrentState = SocketState.Closing; _TPutCmd(ThreadCmd.Dispose); continue;
								case ThreadCmd.Reopen: _TClose(); CurrentState = SocketState.Opening; Thread.Sleep(50); OnConnectedChanged(); continue;
							}
						}
						try {
							byte[] temp = null;
							lock (this) {
								int count = _RemoteSocket.sock.EndReceive(_RemoteSocket.iar);
								// A zero-byte read means the peer closed; falls through to the
								// dropped-link path.
								if (count != 0) {
									lock (Clients) Clients[(IPEndPoint)_RemoteSocket.sock.RemoteEndPoint] = System.DateTime.Now;

									temp = new byte[count];
									// Copies out because the shared buffer is reused by the next
									// BeginReceive.
									System.Array.Copy(_ReadBuffer, temp, count);
									// The next receive is started before raising DataReceived, so
									// handlers run while new data is awaited.
									_RemoteSocket.iar = _RemoteSocket.sock.BeginReceive(_ReadBuffer, 0, _ReadBuffer.Length, SocketFlags.None, null, null);
								}
							}
							if (temp != null) {
								OnDataReceived(temp);
								continue;
							}
						} catch (SocketException) { } catch (System.ObjectDisposedException) { }
						#region connection_dropped
						Logger.Log("Socket " + ToString() + " connection dropped. Open new.");
						_TClose();
						CurrentState = SocketState.Opening;
						OnConnectedChanged();
						Thread.Sleep(50);
						#endregion
						break;
				}
			}
		}

		/// <summary>
		/// Closes both the listening or client socket and any accepted socket; callers must have a
		/// non-null _Soket.
		/// </summary>
		private void _TClose() {
			lock (this) {
				_Soket.Close();
				_Soket = null;
				if (_RemoteSocket != null) {
					_RemoteSocket.sock.Close();
					_RemoteSocket = null;
				}
			}
		}

		/// <summary>
		/// Возвращает строковое представление подключения.
		/// </summary>
		public override string ToString() {
			if (_CEndPoint.Address == IPAddress.Any) return "TCP: " + _CEndPoint.Port.ToString();
			else return "TCP: " + _CEndPoint.ToString();
		}
	}
}
