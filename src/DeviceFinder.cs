/*
 * Runs one network search for devices on a background thread that starts in the constructor. It
 * sends a two-byte probe to UDP port 9999 through a BroadcastClient three times, and after each
 * send it polls every bound socket for one second, turning replies that echo the probe into
 * DeviceItemV1 records. Each round's records go to onItemsReceived. onStateChanged gets true
 * before the socket is opened and false when Find exits, and socket or I/O errors become messages
 * for onError unless Stop has set the stopping flag. All callbacks run on the worker thread, and
 * Stop aborts that thread and waits for it to end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace Obbelix.Device.PulsarEthernet
{
    /// <summary>Поиск устройств в сети. Запускается в отдельном потоке.</summary>
    internal sealed class DeviceFinder
    {
        #region Типы данных

        /// <summary>Общая информация об устройстве.</summary>
        public class BaseDeviceItem
        {
            /// <summary>IP-адрес.</summary>
            public string IP;
            /// <summary>MAC-адрес.</summary>
            public string MAC;
            /// <summary>Произвольные пользовательские данные.</summary>
            public object Tag;

            /// <summary>
            /// Equality compares only the MAC, so a device that has changed its IP still matches
            /// its existing record.
            /// </summary>
            public override bool Equals(object obj)
            {
                BaseDeviceItem item = obj as BaseDeviceItem;
                return item != null && item.MAC == MAC;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>Информация об устройстве с протоколом версии 1.</summary>
        public class DeviceItemV1 : BaseDeviceItem
        {
            /// <summary>Имя устройства.</summary>
            public string Name;
            /// <summary>Версия прошивки.</summary>
            public string Firmware;
        }

        #endregion

        #region Артибуты и методы

        /// <summary>Флаг остановки.</summary>
        private bool stopping;
        /// <summary>Рабочий поток приёмника данных.</summary>
        private Thread worker;
        /// <summary>Метод, вызываемый для информирования об ошибке.</summary>
        private Action<string> onError;
        /// <summary>Метод, вызываемый для информирования об изменении состояния приёмника.</summary>
        private Action<bool> onStateChanged;
        /// <summary>Метод, вызываемый для информирования о приёме новых данных об устройствах.</summary>
        private Action<DeviceItemV1[]> onItemsReceived;

        /// <summary>Создание экземпляра.</summary>
        /// <param name="onStateChanged">Делегат, вызываемый для информирования об изменении в работе.</param>
        /// <param name="onItemsReceived">Делегат, вызываемый для информирования об успешном завершении опроса.</param>
        /// <param name="onError">Делегат, вызываемый для информирования об ошибке.</param>
        public DeviceFinder(Action<bool> onStateChanged, Action<DeviceItemV1[]> onItemsReceived, Action<string> onError)
        {
            // Any of the callbacks may be null; every call site in Find checks for null first.
            this.onError = onError;
            this.onStateChanged = onStateChanged;
            this.onItemsReceived = onItemsReceived;

            // The thread starts at once, so building the object begins the search; there is no
            // separate start call, and the background flag keeps it from holding the process open.
            worker = new Thread(Find);
            worker.IsBackground = true;
            worker.Priority = ThreadPriority.BelowNormal;
            worker.Start();
        }

        /// <summary>Основной метод.</summary>
        private void Find()
        {
            // Three rounds, each with a 1000 ms listening window, so a search lasts about three
            // seconds.
            const int broadcastCount = 3;
            const int receiveTimeout = 1000;

            const int dgramPort = 9999;
            // A reply is accepted only if its first two bytes equal these.
            byte[] dgram = new byte[] { 218, 218 };

            // This is reported before binding, so the caller sees the search begin even when
            // binding fails; the outer finally reports false.
            if (onStateChanged != null) onStateChanged(true);

            try
            {
                // Adapters that fail to bind to the port are left out; only when none binds does the
                // client throw its bind error here.
                BroadcastClient client = new BroadcastClient(dgramPort);
                // Each Receive overwrites this with the sender's address, which becomes the device
                // IP.
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, dgramPort);

                try
                {
                    for (int bc = 0; bc < broadcastCount; bc++)
                    {
                        // The list is new for each round, so a device that answers all three
                        // broadcasts is reported three times.
                        List<DeviceItemV1> items = new List<DeviceItemV1>();
                        client.SendBroadcast(dgram, dgram.Length);

                        DateTime dtStart = DateTime.Now, dtCur;
                        bool hasData;
                        do
                        {
                            hasData = false;

                            foreach (UdpClient udp in client.Interfaces)
                            {
                                // Available > 0 keeps Receive from blocking, and this loop drains
                                // every queued datagram before it moves to the next socket.
                                while (udp.Available > 0)
                                {
                                    hasData = true;

                                    byte[] receive = udp.Receive(ref endPoint);
                                    // Layout: two probe bytes, one byte at index 2 that is
                                    // skipped, six MAC bytes at 3..8, then text from index 9.
                                    // Shorter or mismatched replies are dropped, but they still
                                    // set hasData.
                                    if (receive.Length < 9 || receive[0] != dgram[0] || receive[1] != dgram[1]) continue;
                                    byte[] mac = new byte[6];
                                    Array.Copy(receive, 3, mac, 0, 6);
                                    // The text after the header is decoded with code page 1251.
                                    string data = Encoding.GetEncoding(1251).GetString(receive, 9, receive.Length - 9);

                                    // Удаление подряд идущих пробелов
                                    string[] spl = data.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                    // Rejoins the non-empty pieces with single spaces, e.g.
                                    // "A␣␣B␣␣␣C" becomes "A B C".
                                    data = string.Empty;
                                    for (int j = 0; j < spl.Length; j++)
                                    {
                                        data += spl[j];
                                        if (j != spl.Length - 1) data += " ";
                                    }

                                    // The first non-empty CR-separated line is the name and the
                                    // second is the firmware; a missing one becomes "н/д", e.g.
                                    // "Dev\rv2" gives Name "Dev" and Firmware "v2".
                                    spl = data.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

                                    DeviceItemV1 devItem = new DeviceItemV1();
                                    devItem.IP = endPoint.Address.ToString();
                                    // Hyphen-separated hex pairs, e.g. bytes 00 1A 2B 3C 4D 5E
                                    // give "00-1A-2B-3C-4D-5E".
                                    devItem.MAC = BitConverter.ToString(mac);
                                    devItem.Name = spl.Length > 0 ? spl[0] : "н/д";
                                    devItem.Firmware = spl.Length > 1 ? spl[1] : "н/д";

                                    items.Add(devItem);
                                }
                            }

                            // Не забиваем процессор проверкой данных
                            if (!hasData)Thread.Sleep(100);

                            // The time is read after any sleep, and a pass that starts just before
                            // 1000 ms still finishes draining.
                            dtCur = DateTime.Now;
                        }
                        while (dtCur.Subtract(dtStart).TotalMilliseconds < receiveTimeout);

                        // A round with no valid replies produces no callback.
                        if (items.Count > 0 && onItemsReceived != null) onItemsReceived(items.ToArray());
                    }
                }
                finally
                {
                    // Closing on every exit, exceptions included, frees the port for the next
                    // search.
                    client.Close();
                }
            }
            catch (IOException)
            {
                if (onError != null && !stopping) onError("Ошибка ввода-вывода!");
            }
            catch (SocketException se)
            {
                // Errors are not reported after Stop, because the abort itself can surface as a
                // socket error.
                if(onError == null || stopping)return;

                string msg = se.Message;
                // Known codes get fixed messages, and the AddressAlreadyInUse message includes the
                // port. Any other code passes the system message through.
                switch (se.SocketErrorCode)
                {
                    case SocketError.AddressAlreadyInUse:
                        msg = string.Format("Порт {0} используется в другой программе!", dgramPort);
                        break;
                    case SocketError.AccessDenied:
                        msg = "Нет доступа к локальной сети!";
                        break;
                    case SocketError.OperationAborted:
                    case SocketError.Interrupted:
                        msg = "Транзакция прервана!";
                        break;
                }
                onError(msg);
            }
            finally
            {
                // This also runs when the thread is aborted, and MainForm relies on this false to
                // clear its finder.
                if (onStateChanged != null) onStateChanged(false);
            }
        }

        /// <summary>Проверка активности выполнения поиска устройств.</summary>
        public bool Active
        {
            get
            {
                // Active is false as soon as stopping is set, even while the thread is still
                // alive. Otherwise it is true while the thread is Running or in WaitSleepJoin, for
                // example inside Thread.Sleep(100).
                return (!stopping) ?
                    (worker.ThreadState & ThreadState.Running) == ThreadState.Running || (worker.ThreadState & ThreadState.WaitSleepJoin) == ThreadState.WaitSleepJoin : false;
            }
        }

        /// <summary>Разрушение приёмника.</summary>
        public bool Stop()
        {
            // Returns false when no search is running; otherwise the call blocks until the thread
            // has ended.
            if (!Active) return false;
            try
            {
                stopping = true;
                // The abort raises an exception inside Find whose finally blocks still close the
                // sockets and report the false state.
                worker.Abort();

                // Messages are pumped while waiting because MainForm's state callback uses Invoke
                // onto this same UI thread; without DoEvents the worker's final callback could
                // never run and the thread would never end.
                while (worker.IsAlive)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                }
            }
            catch (ThreadStateException)
            {/* Можно игнорировать */}
            // Returns true even when a ThreadStateException was swallowed.
            return true;
        }

        #endregion
    }
}
