namespace Ixvalin.Comm {
	using System;
	using System.Threading;

	/// <summary>
	/// Класс-предок для всех подключений.
	/// </summary>
	public abstract class CommunicationPort : IDisposable {

		/// <summary>
		/// Освобождает все ресурсы, использованные подключением.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// Неблокирующий метод открытия подключения.
		/// </summary>
		public abstract void Open();

		/// <summary>
		/// Неблокирующий метод закрытия подключения.
		/// </summary>
		public abstract void Close();

		/// <summary>
		/// Блокирующий метод записи в подключение.
		/// </summary>
		/// <param name="data">Передаваемые данные.</param>
		public abstract void Write(byte[] data);

		/// <summary>
		/// Возвращает текущее состояние подключения.
		/// </summary>
		/// <returns>True, если подключение открыто, иначе false.</returns>
		public abstract bool GetConnected();

		#region Events
		private Action<object, byte[]> _DataReceived;
		private Action<object, byte[]> _DataSent;
		private Action<object, PortError> _DataError;
		private Action<object> _ConnectedChanged;

		/// <summary>
		/// Событие: принятие данных из подключения.
		/// </summary>
		public event Action<object, byte[]> DataReceived {
			// Lock-free subscribe: retries the compare-exchange until no other thread replaced the
			// delegate between read and write.
			add {
				Action<object, byte[]> current = this._DataReceived;
				Action<object, byte[]> expected;
				do {
					expected = current;
					Action<object, byte[]> updated = (Action<object, byte[]>)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<Action<object, byte[]>>(ref this._DataReceived, updated, expected);
				} while ((object)current != (object)expected);
			}
			// Lock-free unsubscribe with the same retry loop as add; removing a handler not
			// subscribed leaves the list as it was.
			remove {
				Action<object, byte[]> current = this._DataReceived;
				Action<object, byte[]> expected;
				do {
					expected = current;
					Action<object, byte[]> updated = (Action<object, byte[]>)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<Action<object, byte[]>>(ref this._DataReceived, updated, expected);
				} while ((object)current != (object)expected);
			}
		}

		/// <summary>
		/// Событие: отправка данных через подключение.
		/// </summary>
		public event Action<object, byte[]> DataSent {
			// Same lock-free retry pattern as DataReceived.
			add {
				Action<object, byte[]> current = this._DataSent;
				Action<object, byte[]> expected;
				do {
					expected = current;
					Action<object, byte[]> updated = (Action<object, byte[]>)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<Action<object, byte[]>>(ref this._DataSent, updated, expected);
				} while ((object)current != (object)expected);
			}
			remove {
				Action<object, byte[]> current = this._DataSent;
				Action<object, byte[]> expected;
				do {
					expected = current;
					Action<object, byte[]> updated = (Action<object, byte[]>)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<Action<object, byte[]>>(ref this._DataSent, updated, expected);
				} while ((object)current != (object)expected);
			}
		}

		/// <summary>
		/// Событие: ошибка при работе подключения.
		/// </summary>
		public event Action<object, PortError> DataError {
			// Same lock-free retry pattern as DataReceived.
			add {
				Action<object, PortError> current = this._DataError;
				Action<object, PortError> expected;
				do {
					expected = current;
					Action<object, PortError> updated = (Action<object, PortError>)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<Action<object, PortError>>(ref this._DataError, updated, expected);
				} while ((object)current != (object)expected);
			}
			remove {
				Action<object, PortError> current = this._DataError;
				Action<object, PortError> expected;
				do {
					expected = current;
					Action<object, PortError> updated = (Action<object, PortError>)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<Action<object, PortError>>(ref this._DataError, updated, expected);
				} while ((object)current != (object)expected);
			}
		}

		/// <summary>
		/// Событие: изменение состояния подключения (обрыв/установка соединения).
		/// </summary>
		public event Action<object> ConnectedChanged {
			// Same lock-free retry pattern as DataReceived.
			add {
				Action<object> current = this._ConnectedChanged;
				Action<object> expected;
				do {
					expected = current;
					Action<object> updated = (Action<object>)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<Action<object>>(ref this._ConnectedChanged, updated, expected);
				} while ((object)current != (object)expected);
			}
			remove {
				Action<object> current = this._ConnectedChanged;
				Action<object> expected;
				do {
					expected = current;
					Action<object> updated = (Action<object>)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<Action<object>>(ref this._ConnectedChanged, updated, expected);
				} while ((object)current != (object)expected);
			}
		}

		/// <summary>
		/// В порожденном классе код события.
		/// </summary>
		/// <param name="data">Переданные данные.</param>
		protected virtual void OnDataReceived(byte[] data) {
			// The field is read once, so a handler removed on another thread cannot leave it null
			// between the check and the call.
			Action<object, byte[]> handler = _DataReceived;
			if (handler != null)
				handler(this, data);
		}

		/// <summary>
		/// В порожденном классе код события.
		/// </summary>
		/// <param name="data">Переданные данные.</param>
		protected virtual void OnDataSent(byte[] data) {
			Action<object, byte[]> handler = _DataSent;
			if (handler != null)
				handler(this, data);
		}

		/// <summary>
		/// В порожденном классе код события.
		/// </summary>
		/// <param name="errorcode">Код ошибки.</param>
		protected virtual void OnError(PortError errorcode) {
			Action<object, PortError> handler = _DataError;
			if (handler != null)
				handler(this, errorcode);
		}

		/// <summary>
		/// В порожденном классе код события.
		/// </summary>
		protected virtual void OnConnectedChanged() {
			Action<object> handler = _ConnectedChanged;
			if (handler != null)
				handler(this);
		}
		#endregion

		private object _Parameters;

		/// <summary>
		/// Текущие параметры подключения.
		/// </summary>
		public object Parameters {
			get {
				return this._Parameters;
			}
			protected set {
				this._Parameters = value;
			}
		}

		/// <summary>
		/// Блокирующий метод ожидания соединения с таймаутом.
		/// </summary>
		/// <param name="ms">Время таймаута в миллисекундах.</param>
		public void WaitConnected(int ms) {
			// The timeout is measured on the clock, since a 1 ms sleep can last a whole timer tick;
			// zero or negative ms returns at once.
			int start = Environment.TickCount;
			while (!Connected && Environment.TickCount - start < ms) {
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Устанавливает и возвращает значение состояния подключения.
		/// </summary>
		public bool Connected {
			get {
				return GetConnected();
			}
			// Setting the current value again does nothing; otherwise it only queues Open or
			// Close, so the state may not have changed on return.
			set {
				if (GetConnected() == value) {
					return;
				} else {
					if (value) {
						this.Open();
					} else {
						this.Close();
					}
				}
			}
		}

		/// <summary>
		/// Манипулятор, для перевода состояния между state в значение UserState.
		/// </summary>
		public class UserStateProcessor {
			private int UserState = 0;

			/// <summary>
			/// Считывает текущее состояние.
			/// </summary>
			public int GetCurrent() {
				return UserState;
			}

			/// <summary>
			/// Меняет текущее состояние.
			/// </summary>
			public void Set(int value) {
				Interlocked.Exchange(ref UserState, value);
			}

			/// <summary>
			/// Меняет текущее состояние только если текущее состояние равняется tryval.
			/// </summary>
			/// <param name="tryval">Состояние, которое должно быть текущим для изменения.</param>
			/// <param name="newval">Новое состояние в случае успешного изменения.</param>
			public bool Switch(int tryval, int newval) {
				// Returns true only when the value was tryval and is now newval.
				return Interlocked.CompareExchange(ref UserState, newval, tryval) == tryval;
			}
		}
		public UserStateProcessor UserState = new UserStateProcessor();

		protected CommunicationPort() {
		}

		/// <summary>
		/// В порожденном классе устанавливает параметры подключения.
		/// </summary>
		/// <param name="Params">Новые параметры.</param>
		public abstract void SetParameters(Object Params);
	}
}
