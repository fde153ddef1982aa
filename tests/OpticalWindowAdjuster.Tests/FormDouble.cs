/*
 * Plays the main window. The main class assigns its callbacks here and drives the form through the
 * Async methods, which only set flags or append to the log. The four enable flags make up the
 * Connected, Disconnected and error states the tests check. RunAdjustment and WaitForEndOfRun poll
 * the log until a run reports its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRIVETEC;

namespace OpticalWindowAdjuster.Tests
{
    /// <summary>
    /// Test double of the main window: records logs, dialogs and the enabled controls, and answers
    /// the password dialog from a queue (null = Cancel).
    /// </summary>
    internal sealed class FormDouble : IOpticalWindowAdjusterForm
    {
        /// <summary>
        /// Every read and write takes this list's lock, so polling from Wait.Until does not clash
        /// with entries added while a run goes on.
        /// </summary>
        private readonly List<KeyValuePair<NoticeLevel, string>> logs = new List<KeyValuePair<NoticeLevel, string>>();

        public Queue<string> Passwords { get; } = new Queue<string>();
        public List<PasswordAuthResult> RefusalReasons { get; } = new List<PasswordAuthResult>();
        /// <summary>
        /// Each instance creates its own new folder under the temp path at construction, so files
        /// from different tests never share a folder.
        /// </summary>
        public string FileOutputFolder { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        public int AdjustTargetValue => Config.AdjustTargetValue;
        public string SerialNumber { get; private set; }
        public bool SearchEnabled { get; private set; }
        public bool ConnectEnabled { get; private set; }
        public bool DisconnectEnabled { get; private set; }
        public bool AdjustEnabled { get; private set; }
        public bool IsAdjusting { get; set; }
        public bool IsRebooting { get; set; }

        public Func<string[]> SearchSerialPortsCallback { get; set; }
        public Func<string, bool> ConnectCallback { get; set; }
        public Action DisconnectCallback { get; set; }
        public Action AsyncStartAdjustCallback { get; set; }
        public Action ExecutionCancelCallback { get; set; }
        public Action ExitApplicationCallback { get; set; }

        /// <summary>
        /// Connected means only Disconnect and Adjust are on, Disconnected is the reverse, and the
        /// error state leaves only Disconnect on.
        /// </summary>
        public bool IsConnectedState => !SearchEnabled && !ConnectEnabled && DisconnectEnabled && AdjustEnabled;
        public bool IsDisconnectedState => SearchEnabled && ConnectEnabled && !DisconnectEnabled && !AdjustEnabled;
        public bool IsErrorState => !SearchEnabled && !ConnectEnabled && DisconnectEnabled && !AdjustEnabled;

        public bool Logged(NoticeLevel level, string simple)
        {
            lock (logs) return logs.Any(l => l.Key == level && l.Value == simple);
        }

        /// <summary>Starts the adjustment as the button does and waits until the run has ended.</summary>
        public void RunAdjustment()
        {
            AsyncStartAdjustCallback();
            WaitForEndOfRun();
        }

        public void WaitForEndOfRun()
        {
            // The first wait ends at the completion dialog or any NG dialog, within five minutes.
            // The second waits up to ten seconds for IsAdjusting to clear. Either timeout throws
            // TimeoutException.
            Wait.Until(() => Logged(NoticeLevel.DialogOK, "Adjustment completed.") || DialogNGShown(), TimeSpan.FromMinutes(5));
            Wait.Until(() => !IsAdjusting, TimeSpan.FromSeconds(10));
        }

        private bool DialogNGShown()
        {
            lock (logs) return logs.Any(l => l.Key == NoticeLevel.DialogNG);
        }

        public void AsyncShowLogs(NoticeLevel level, ShowMessages messages)
        {
            lock (logs) logs.Add(new KeyValuePair<NoticeLevel, string>(level, messages.Simple));
        }

        public PasswordInput ShowPasswordInputDialog()
        {
            // Dequeue throws on an empty queue, so a test must queue one entry per dialog shown. A
            // null entry gives a cancelled input with an empty password.
            string password = Passwords.Dequeue();
            return new PasswordInput(password != null, password ?? "");
        }

        public PasswordInput ShowPasswordInputDialog(PasswordAuthResult preAuthResult)
        {
            // The reason for asking again is recorded before the next queued answer is given.
            RefusalReasons.Add(preAuthResult);
            return ShowPasswordInputDialog();
        }

        public void AsyncShowSerialNumber(string serialNumber) => SerialNumber = serialNumber;
        public void AsyncSwitchSearchEnable(bool isEnable) => SearchEnabled = isEnable;
        public void AsyncSwitchConnectionEnable(bool isEnable) => ConnectEnabled = isEnable;
        public void AsyncSwitchDisconnectionEnable(bool isEnable) => DisconnectEnabled = isEnable;
        public void AsyncSwitchAdjustEnable(bool isEnable) => AdjustEnabled = isEnable;
        /// <summary>
        /// No test checks these, so they do nothing.
        /// </summary>
        public void AsyncSwitchInputEnable(bool isEnable) { }
        public void AsyncSwitchCOMListEnable(bool isEnable) { }
        public void AsyncSwitchFolderSelectEnable(bool isEnable) { }
        public void AsyncChangeAdjustText(string simple, string detail) { }
        public void AsyncShowParameters(ParameterType type, DASelectType DAType, int innerChannel, int value, bool isValidValue) { }
        public void AsyncResetParameters() { }
    }
}
