/*
 * Runs a delegate on a BackgroundWorker thread while a small modal dialog blocks the caller, then
 * hands back the delegate's result. DoWork fills a fresh form and calls ShowDialog. OnShown starts
 * the worker, and the completion handler sets DialogResult, which closes the dialog so DoWork can
 * return the result, return default or throw the error. The running code reports through the form
 * itself, and a UI-thread timer copies its progress values into the bar. A watchdog timer or a
 * user close aborts the worker thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using BrivaNor.Knihovny;
using System.IO;
using System.Threading;

namespace BrivaNor.Formulare.Background
{
    public class BackgroundWorkerForm<ArgumentT, ResultT> : ZForm, IBackgroundApi, IProgress
    {
        public delegate ResultT AkceHandler(IBackgroundApi api, ArgumentT arg);
        public event AkceHandler Handler;
        /// <summary>
        /// DoWork or Sleep sets Argument and Handler before ShowDialog. Worker_DoWork reads them on
        /// the worker thread and stores the return in Result, which the caller reads only after the
        /// dialog closes.
        /// </summary>
        ArgumentT Argument;
        ResultT Result;
        Exception Ex;
        #region windowscontrols
        private System.ComponentModel.IContainer components = null;
        public BackgroundWorker Worker;
        private ProgressBar Progress;
        private System.Windows.Forms.Timer UpdateProgressTimer;
        private System.Windows.Forms.Timer WatchdogTimer;
        private ProgressBarStyle _style;
        private int _minimum;
        private int _maximum;
        private int _value;
        /// <summary>
        /// Set from the handler thread by the progress setters and cleared by the UI timer, so the
        /// bar is touched at most once per tick however often the values change.
        /// </summary>
        private bool Dirty;
        private Thread WorkerThread;
        #endregion
        public BackgroundWorkerForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Example: with timeoutMs 5000, if the handler still runs after five seconds, the watchdog
        /// aborts it and the call throws a WrapException around a BreakException instead of
        /// returning. Zero means no limit, and Timer.Interval rejects a negative value before the
        /// dialog opens.
        /// </summary>
        public static ResultT DoWork(string text, ArgumentT argument, AkceHandler handler, int timeoutMs = 0)
        {
            using (BackgroundWorkerForm<ArgumentT, ResultT> form = new BackgroundWorkerForm<ArgumentT, ResultT>())
            {
                if(!string.IsNullOrEmpty(text)) form.Text = text;
                form.Argument = argument;
                form.Handler = handler;
                if (timeoutMs != 0)
                {
                    form.WatchdogTimer.Interval = timeoutMs;
                    form.WatchdogTimer.Start();
                }
                DialogResult result = form.ShowDialog();
                // Checked before DialogResult, because an error also closes the dialog, with
                // Abort. A plain cancel returns default(ResultT).
                if (form.Ex != null) throw new WrapException(form.Ex);
                if (result == DialogResult.OK)
                {
                    return form.Result;
                }
                else
                {
                    return default(ResultT);
                }
            }
        }

        public static void Sleep(int aInterval)
        {
            // Without an interactive session no dialog is shown and the current thread sleeps.
            // Otherwise the wait runs on the worker, so the dialog keeps the UI responsive.
            if (!Environment.UserInteractive)
            {
                Thread.Sleep(aInterval);
                return;
            }
            using (BackgroundWorkerForm<int, bool> form = new BackgroundWorkerForm<int, bool>())
            {
                form.Text = ZRes.PracujiCekejte;
                form.Argument = aInterval;
                form.Handler += (api, arg) => { Thread.Sleep(arg); return true; };
                form.ShowDialog();
                if (form.Ex != null) throw new WrapException(form.Ex);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            TaskbarProgress.SetState(TaskbarProgress.TaskbarStates.Indeterminate);
            // The worker starts only once the dialog is visible, so its completion can always
            // close it. The handler does not use this argument; it reads the Argument field.
            Worker.RunWorkerAsync(this.Tag);
            UpdateProgressTimer.Start();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Viz http://blogs.msdn.com/b/ericgu/archive/2004/01/29/64544.aspx
            if (!Misc.IsRunningOnMono() && Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "BackgroundWorkerForm thread";
            }
            // Kept so DoAbort can stop this thread, and cleared once the handler ends, so that the
            // pool thread is not stopped later in other work.
            WorkerThread = Thread.CurrentThread;
            try { if (Handler != null) Result = Handler(this, Argument); }
            finally { WorkerThread = null; }
        }
        /// <summary>
        /// Runs on the UI thread, either when the worker ends or directly from DoAbort. Setting
        /// DialogResult on the modal form closes it and releases ShowDialog in DoWork. Error is
        /// tested before Cancelled, so an abort, which carries both, is reported as an exception.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WatchdogTimer.Stop();
            TaskbarProgress.SetState(TaskbarProgress.TaskbarStates.NoProgress);
            if (e.Error != null)
            {
                DialogResult = DialogResult.Abort;
                Ex = e.Error;
            }
            else if (e.Cancelled)
            {
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (File.Exists("/etc/passwd")) return; // Na mono se UserClosing posílá jen tak :-(
                // The abort raises a completion that closes the dialog. If the handler has already
                // finished, DoAbort does nothing and the close goes ahead.
                DoAbort("UserClosing");
            }
        }

        #region IProgress
        public bool CancellationPending { get { return Worker.CancellationPending; } }
        public void ReportProgress(int percentProgress)
        {
            Worker.ReportProgress(percentProgress);
        }
        public void ReportProgress(int percentProgress, object userState)
        {
            Worker.ReportProgress(percentProgress, userState);
        }
        public ProgressBarStyle Style
        {
            get { return _style; }
            set
            {
                _style = value;
                TaskbarProgress.SetState(value);
            }
        }
        public int Minimum { get { return _minimum; } set { _minimum = value; Dirty = true; } }
        public int Maximum { get { return _maximum; } set { _maximum = value; Dirty = true; } }
        public int Value { get { return _value; } set { _value = value; Dirty = true; } }
        #endregion

        private void UpdateProgressTimer_Tick(object sender, EventArgs e)
        {
            // Jen pro Mono :-(
            // Pokud jsou ve vedlejším threadu hrozně jedetailní zprávy (IMAP klient), tak klesá výkon !!!
            try
            {
                // The first dirty tick turns the marquee bar into a continuous one. Minimum and
                // Maximum are applied before Value. With Maximum 50 and Value 80, the ProgressBar
                // setter throws and the exception is swallowed. Dirty is already cleared, so the
                // bar keeps its old value until a setter runs again.
                if (!Dirty) return;
                Dirty = false;
                if (Progress.Style != ProgressBarStyle.Continuous)
                {
                    Progress.Style = ProgressBarStyle.Continuous;
                    TaskbarProgress.SetState(TaskbarProgress.TaskbarStates.Normal);
                }
                if (Progress.Minimum != Minimum) Progress.Minimum = Minimum;
                if (Progress.Maximum != Maximum)
                {
                    Progress.Maximum = Maximum;
                    TaskbarProgress.SetValue(Progress.Value, Progress.Maximum);
                }
                if (Progress.Value != Value)
                {
                    Progress.Value = Value;
                    TaskbarProgress.SetValue(Progress.Value, Progress.Maximum);
                }
            }
            catch
            {
                // /ignored
            }
        }

        private void WatchdogTimer_Tick(object sender, EventArgs e)
        {
            DoAbort("Watchdog");
        }

        private void DoAbort(string from)
        {
            // Read once, because the worker clears the field when its handler ends.
            Thread thread = WorkerThread;
            if (thread != null)
            {
                thread.Abort();
                WorkerThread = null;
                Worker.Dispose();
                // The completion is raised here directly, carrying a BreakException that names the
                // source and Cancelled true, so the dialog closes at once and the caller gets the
                // exception.
                Worker_RunWorkerCompleted(this, new RunWorkerCompletedEventArgs(null, new BreakException("Break " + from), true));
            }
        }
        /// <summary>
        /// Lets the handler change the dialog title from its own thread. Invoke runs the assignment
        /// on the UI thread and waits for it to finish.
        /// </summary>
        public void SetText(string value)
        {
            if (InvokeRequired)
            {
                MethodInvoker mi = () => Text = value;
                Invoke(mi);
            }
            else
            {
                Text = value;
            }
        }

        #region windowscode
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Worker = new System.ComponentModel.BackgroundWorker();
            this.Progress = new System.Windows.Forms.ProgressBar();
            this.UpdateProgressTimer = new System.Windows.Forms.Timer(this.components);
            this.WatchdogTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // Worker
            // 
            this.Worker.WorkerReportsProgress = true;
            this.Worker.WorkerSupportsCancellation = true;
            this.Worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Worker_DoWork);
            this.Worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Worker_RunWorkerCompleted);
            // 
            // Progress
            // 
            this.Progress.Location = new System.Drawing.Point(12, 12);
            this.Progress.Name = "Progress";
            this.Progress.Size = new System.Drawing.Size(413, 23);
            this.Progress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.Progress.TabIndex = 0;
            // 
            // UpdateProgressTimer
            // 
            this.UpdateProgressTimer.Tick += new System.EventHandler(this.UpdateProgressTimer_Tick);
            // 
            // WatchdogTimer
            // 
            this.WatchdogTimer.Tick += new System.EventHandler(this.WatchdogTimer_Tick);
            // 
            // BackgroundWorkerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(437, 48);
            this.Controls.Add(this.Progress);
            this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "BackgroundWorkerForm";
            this.Text = "Pracuji, čekejte prosím";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
