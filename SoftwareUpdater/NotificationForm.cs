/*
 * A borderless window at the bottom right of the primary screen's work area that fades in and
 * closes itself about four seconds after it is shown. Callers set NotificationText and optionally
 * BackColor, then call ShowDialog, which returns when the timer closes the form.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace SoftwareUpdater
{
    public class NotificationForm : Form
    {
        /// <summary>
        /// Milliseconds counted since the form was shown, in steps of the timer interval.
        /// </summary>
        private int nbMillisec = 0;
        public string NotificationText
        {
            get { return txtNotification.Text; }
            set
            {
                txtNotification.Text = value;
                // Clears any selection the text box would otherwise show after the text is set.
                txtNotification.SelectionLength = 0;
            }
        }

        private Timer timer = new Timer();

        public NotificationForm()
        {
            InitializeComponent();

            // Starts invisible; each tick adds 0.1, so the form is about fully opaque after 10
            // ticks, or 500 ms.
            Opacity = 0;
            // The designer disables the form, so it is enabled again here.
            this.Enabled = true;           
            WindowState = FormWindowState.Normal;
            StartPosition = FormStartPosition.Manual;
            // Places the right edge one pixel inside the work area and the bottom edge on it.
            Location = new Point((Screen.PrimaryScreen.WorkingArea.Right - Size.Width) - 1, Screen.PrimaryScreen.WorkingArea.Bottom - Height);
            txtNotification.BorderStyle = BorderStyle.None;


            Shown += OnFormShown;
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            // This is the Windows Forms timer, so Tick runs on the UI thread.
            timer.Interval = 50;
            timer.Tick += timer_Tick;
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            Opacity += 0.1;

            nbMillisec += timer.Interval;

            // With a 50 ms interval this test is met on the 80th tick; an interval that does not
            // divide 4000 would never match it.
            if (nbMillisec == 4000)
            {
                timer.Tick -= timer_Tick;
                timer.Stop();

                // Closing ends the modal ShowDialog loop; the caller still disposes the form.
                Close();
            }
        }

        

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lblTitle = new Label();
            txtNotification = new TextBox();
            pblPadding = new Panel();
            pblPadding.SuspendLayout();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.AutoSize = true;
            lblTitle.Font = new Font("Arial", 10F, FontStyle.Bold, GraphicsUnit.Point, ((Byte) (0)));
            lblTitle.ForeColor = Color.White;
            lblTitle.Location = new Point(9, 9);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(218, 16);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Software Upgrade Notification";
            // 
            // txtNotification
            // 
            txtNotification.AcceptsReturn = true;
            txtNotification.BackColor = Color.White;
            txtNotification.BorderStyle = BorderStyle.None;
            txtNotification.Location = new Point(12, 3);
            txtNotification.Multiline = true;
            txtNotification.Name = "txtNotification";
            txtNotification.ReadOnly = true;
            txtNotification.Size = new Size(385, 86);
            txtNotification.TabIndex = 1;
            txtNotification.TabStop = false;
            // 
            // pblPadding
            // 
            pblPadding.BackColor = Color.White;
            pblPadding.Controls.Add(txtNotification);
            pblPadding.Location = new Point(12, 28);
            pblPadding.Name = "pblPadding";
            pblPadding.Size = new Size(412, 97);
            pblPadding.TabIndex = 2;
            // 
            // NotificationForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(((((Byte) (0)))), ((((Byte) (155)))), ((((Byte) (62)))));
            ClientSize = new Size(436, 137);
            ControlBox = false;
            Controls.Add(pblPadding);
            Controls.Add(lblTitle);
            Enabled = false;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "NotificationForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "NotificationForm";
            pblPadding.ResumeLayout(false);
            pblPadding.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private IContainer components;
        private Label lblTitle;
        private TextBox txtNotification;
        private Panel pblPadding;
    }
}
