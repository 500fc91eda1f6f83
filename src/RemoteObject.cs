/*
 * A remoting object that links two processes of the app. The first process creates the instance,
 * and its constructor captures that thread's dispatcher. A later process calls Send through a
 * proxy, passing its command-line arguments. Send queues the Receive event onto the captured
 * dispatcher and returns without waiting, so handlers run on the creating thread.
 */
using System;
using System.Windows.Threading;

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// アプリ間I/F（IPC）用リモートオブジェクト
    /// 2つ目に起動したプロセスが Send を呼ぶと、1つ目のプロセスのUIスレッドで Receive が発生する
    /// </summary>
    public class RemoteObject : MarshalByRefObject
    {
        /// <summary>
        /// 受信イベント引数
        /// </summary>
        public class RemoteEventArgs : EventArgs
        {
            /// コマンドライン引数
            public string[] CommandArgs { get; private set; }

            public RemoteEventArgs(string[] commandArgs)
            {
                this.CommandArgs = commandArgs;
            }
        }

        public delegate void RemoteEventHandler(RemoteEventArgs e);

        /// <summary>
        /// 受信イベント
        /// </summary>
        public event RemoteEventHandler Receive;

        /// 生成したスレッド（UIスレッド）のディスパッチャ
        private Dispatcher _Dispatcher;

        public RemoteObject()
        {
            this._Dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// 送信（サーバ側プロセスで受信イベントを発生させる）
        /// </summary>
        /// <param name="commandArgs">コマンドライン引数</param>
        public void Send(string[] commandArgs)
        {
            this._Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // Receive is read when the queued work runs, not when Send is called. With no
                // handler attached at that point, the arguments are dropped.
                if (this.Receive != null)
                {
                    this.Receive(new RemoteEventArgs(commandArgs));
                }
            }));
        }

        /// <summary>
        /// リースを無期限にする（アプリ起動中は常に受信可能）
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
