/*
 * Keeps one page's navigation record: a page type fixed at construction, a parameter list, a state
 * dictionary and an optional UserControl instance. It also carries a restore event, which
 * RunRecoveryPageEvent invokes and RemoveEventHandler detaches.
 */
using System;
using System.Collections.Generic;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    class PageNavigationEntity
    {
        private Type _PageType;
        public List<object> _PageParam;
        public Dictionary<String, Object> _PageState;
        private System.Windows.Controls.UserControl _PageInstance;
      
        public Type PageType
        {
            get { return _PageType; }
        }

        public List<object> PageParam
        {
            get { return _PageParam; }
            set { _PageParam = value; }
        }

        public Dictionary<String, Object> PageState
        {
            get { return _PageState; }
            set { _PageState = value; }
        }

        public void ClearPageState()
        {
            // A fresh dictionary replaces the old one instead of clearing it, so any reference
            // obtained earlier from PageState still holds the old entries.
            _PageState = new Dictionary<String, Object>();
        }

        public System.Windows.Controls.UserControl PageInstanse
        {
            get { return _PageInstance; }
            set { _PageInstance = value; }
        }

        public event MainWindow.RecoveryPageEventHandler RecoveryPageEvent;

        /// <summary>
        /// ページ復元イベントデリゲートを実行します。
        /// </summary>
        public void RunRecoveryPageEvent()
        {
            // With no subscribers the event is null, so this check makes the call do nothing.
            if (RecoveryPageEvent != null)
            {
                RecoveryPageEvent();
            }
        }

        public PageNavigationEntity(Type type, List<object> paramList)
        {
            // PageType has no setter, so the type can only be set here.
            this._PageType = type;
            this._PageParam = paramList;
            // State starts empty, so callers can add keys without a null check.
            this._PageState = new Dictionary<string, object>();
        }

        /// <summary>
        /// デリゲートメソッドに登録している全てのイベントを削除
        /// 登録したデリゲートなし：そのまま
        /// </summary>
        public void RemoveEventHandler()
        {
            if (this.RecoveryPageEvent != null)
            {
                Delegate[] delegateList = RecoveryPageEvent.GetInvocationList();
                foreach (Delegate d in delegateList)
                {
                    // Each entry in the invocation list is removed in turn. A handler subscribed
                    // twice appears twice and is removed twice.
                    this.RecoveryPageEvent -= d as MainWindow.RecoveryPageEventHandler;
                }
                this.RecoveryPageEvent = null;
            }
        }
    }
}
