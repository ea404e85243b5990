/*
 * Runs the rating dialog: the user picks stars, then Submit records the rating as an analytics
 * event, opens a support or review page and closes the form. The constructor picks one of three
 * plans. A remaps the rating through RatingSwitchHelper.StarInfo before tracking, B tracks only
 * when its flag is set, and C sets that flag from collectType and the stored status. State goes
 * through RatingConfig, and the remote table can also preselect stars when the form loads.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WUL.Ctrls;
using WUL.Localization;
using Syromex.DrFone.Common.GATracker;
using ZALRELIN.Common;
using System.Threading;
using Syromex.CBS;

namespace DrFone.OnlineRating
{
    enum CollectPlan
    {
        A = 0,
        B = 1,
        C = 2
    }

    internal class StarRatingGuideForm : GHostForm
    {
        /// <summary>
        /// Last rating from the star control; it is 0 until a star is chosen.
        /// </summary>
        private int ratingResult;
        private CollectPlan plan;
        /// <summary>
        /// Decides whether plans B and C send the analytics event. Plan C sets it on submit for
        /// collect types 1 to 3 and leaves it false otherwise.
        /// </summary>
        private bool isCollectData;
        private int collectType;
        private System.ComponentModel.IContainer components = null;
        private StarRatingControl starRatingControl;
        private GLabel desclbl;
        private GCheckBox optionCheckBox;
        private GButton submitBtn;
        private GLabel tiplbl;

        public StarRatingGuideForm()
        {
            InitializeComponent();
            plan = CollectPlan.A;
        }

        public StarRatingGuideForm(bool isCollectData)
        {
            InitializeComponent();
            plan = CollectPlan.B;
            this.isCollectData = isCollectData;
        }

        public StarRatingGuideForm(int collectType)
        {
            InitializeComponent();
            plan = CollectPlan.C;
            this.collectType = collectType;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.starRatingControl.RatingClick += new RatingResultEventHandler(starRatingControl_RatingClick);
            // The don't-show-again box appears only when a rating has been submitted before.
            this.optionCheckBox.Visible = RatingConfig.GetInstance().HasRated;
            // Entry 6 is not a star value. Its new_value, when present, preselects that many stars
            // and raises RatingClick as if clicked, which also enables Submit.
            if (RatingSwitchHelper.StarInfo.ContainsKey(6))
            {
                int display = RatingSwitchHelper.StarInfo[6].new_value;
                starRatingControl.SetStar(display);
            }
        }

        private void starRatingControl_RatingClick(object sender, RatingResultArgs args)
        {
            ratingResult = args.RatingResult;
            // Ratings 1–2, 3 and 4–5 each map to one localized tip. Submit is enabled for any
            // rating.
            switch (ratingResult)
            {
                case 1:
                case 2:
                    tiplbl.Text = ML.GetText("INF_RatingDisappointed", "Disappointed!");
                    break;
                case 3:
                    tiplbl.Text = ML.GetText("INF_RatingNoBad", "Not too bad!");
                    break;
                case 4:
                case 5:
                    tiplbl.Text = ML.GetText("INF_RatingAmazing", "Amazing!");
                    break;
                default:
                    break;
            }
            submitBtn.Enabled = true;
        }

        private void submitBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Set first, so the flag is stored even if tracking or opening the page fails.
                RatingConfig.GetInstance().HasRated = true;
                // Example: key Default gives the action Default_Rate.
                string gaAction = string.Format("{0}_Rate", RatingConfig.RatingIniFileKey);
                if (plan == CollectPlan.C)
                {
                    switch (collectType)
                    {
                        case 1:
                            this.isCollectData = true;
                            break;
                        case 2:
                            {
                                this.isCollectData = true;
                                if (RatingConfig.GetInstance().OperationStatus == (int)OperateResult.Failed)
                                {
                                    if (ratingResult < 4)
                                    {
                                        Random ran = new Random(Guid.NewGuid().GetHashCode());
                                        // Next(0, 1000000000) returns 0..999999999, so 1 + r ≤
                                        // 500000000 holds for exactly half of the 10^9 draws.
                                        if (1 + ran.Next(0, 1000000000) <= 500000000)
                                        {
                                            this.isCollectData = false;
                                        }
                                    }
                                }
                            }
                            break;
                        case 3:
                            {
                                this.isCollectData = RatingConfig.GetInstance().OperationStatus == (int)OperateResult.Success ? true : false;
                                break;
                            }
                        default:
                            break;
                    }
                }
                switch (plan)
                {
                    case CollectPlan.A:
                        {
                            int star = ratingResult;
                            // Without an entry for this rating, the raw rating is tracked. With
                            // one, GetValue returns new_value with probability percent/100 and
                            // old_value otherwise, and a result of 0 is not tracked.
                            if (RatingSwitchHelper.StarInfo.ContainsKey(ratingResult))
                            {
                                var t = RatingSwitchHelper.StarInfo[ratingResult];
                                star = GetValue(t.old_value, t.percent, t.new_value);
                            }
                            if (star != 0)
                            {
                                GATracker.Instance.TrackEvent("Do_Rating", gaAction, star.ToString());
                            }
                            break;
                        }
                    default:
                        if (this.isCollectData)
                        {
                            GATracker.Instance.TrackEvent("Do_Rating", gaAction, ratingResult.ToString());
                        }
                        break;
                }

                string url = string.Empty;
                // Ratings 1 and 2 open the support page, and 3 to 5 open the configured rating
                // page. Each has a fixed fallback when the customization value is empty.
                if (ratingResult < 3)
                {
                    url = CustomizeClient.SupportPage;
                    if (string.IsNullOrEmpty(url))
                    {
                        url = "https://support.example/support/";
                    }
                }
                else
                {
                    url = CustomizeClient.StringInfo("OnlineRatingPage");
                    if (string.IsNullOrEmpty(url))
                    {
                        url = @"http://go.example/go.php?m=ck&pid=3360&num=51";
                    }
                }
                FileUtils.OpenUrl(url, true);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Submit Rating Record Error:{0}", ex));
            }
            finally
            {
                // Runs after success or failure: the button is disabled against a second click,
                // the window is hidden, and the form closes after a short pause.
                this.submitBtn.Enabled = false;
                this.Visible = false;
                Thread.Sleep(200);
                this.Close();
            }
        }

        /// <summary>
        /// Example: percent 30 returns destValue when 1 + r ≤ 300000000, which holds for 300000000
        /// of the 10^9 draws, so 30% of the time. Percent 0 always gives srcValue and percent 100
        /// always gives destValue.
        /// </summary>
        private int GetValue(int srcValue, int percent, int destValue)
        {
            Random ran = new Random(Guid.NewGuid().GetHashCode());
            if (1 + ran.Next(0, 1000000000) <= percent * 10000000)
            {
                return destValue;
            }
            return srcValue;
        }

        private void showOption_Click(object sender, EventArgs e)
        {
            // Stored at once on each click, not on submit.
            RatingConfig.GetInstance().HasSelectNoShowAgain = this.optionCheckBox.Checked;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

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
            this.desclbl = new GLabel();
            this.optionCheckBox = new GCheckBox();
            this.submitBtn = new GButton();
            this.tiplbl = new GLabel();
            this.starRatingControl = new StarRatingControl();
            this.SuspendLayout();
            // 
            // desclbl
            // 
            this.desclbl.Font = new System.Drawing.Font("Tahoma", 10.5F, System.Drawing.FontStyle.Bold);
            this.desclbl.ForeColor = System.Drawing.Color.FromArgb(80, 80, 80);
            this.desclbl.Location = new System.Drawing.Point(0, 30);
            this.desclbl.Name = "desclbl";
            this.desclbl.Size = new System.Drawing.Size(530, 30);
            this.desclbl.Text = "Rate Dr.Fone";
            this.desclbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // optionCheckBox
            // 
            this.optionCheckBox.AutoSize = true;
            this.optionCheckBox.Font = new System.Drawing.Font("Tahoma", 9.5F);
            this.optionCheckBox.ForeColor = System.Drawing.Color.FromArgb(80, 80, 80);
            this.optionCheckBox.Location = new System.Drawing.Point(20, 290);
            this.optionCheckBox.Name = "optionCheckBox";
            this.optionCheckBox.Size = new System.Drawing.Size(151, 32);
            this.optionCheckBox.TabStop = true;
            this.optionCheckBox.Text = "Don't show me again!";
            this.optionCheckBox.Click += new System.EventHandler(this.showOption_Click);
            // 
            // submitBtn
            // 
            this.submitBtn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.submitBtn.BackgroundSkin = "BlueButton";
            this.submitBtn.Enabled = false;
            this.submitBtn.Location = new System.Drawing.Point(420, 290);
            this.submitBtn.Name = "submitBtn";
            this.submitBtn.Size = new System.Drawing.Size(90, 32);
            this.submitBtn.Text = "Submit";
            this.submitBtn.Click += new System.EventHandler(this.submitBtn_Click);
            // 
            // tiplbl
            // 
            this.tiplbl.Font = new System.Drawing.Font("Tahoma", 9.5F);
            this.tiplbl.ForeColor = System.Drawing.Color.FromArgb(80, 80, 80);
            this.tiplbl.Location = new System.Drawing.Point(0, 193);
            this.tiplbl.Name = "tiplbl";
            this.tiplbl.Size = new System.Drawing.Size(530, 30);
            this.tiplbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // starRatingControl
            // 
            this.starRatingControl.Location = new System.Drawing.Point(133, 110);
            this.starRatingControl.Name = "starRatingControl";
            this.starRatingControl.Size = new System.Drawing.Size(280, 48);
            this.starRatingControl.TabStop = true;
            // 
            // StarRatingGuideForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(530, 343);
            this.CloseBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.FullSkin = true;
            this.GControls.Add(this.starRatingControl);
            this.GControls.Add(this.desclbl);
            this.GControls.Add(this.optionCheckBox);
            this.GControls.Add(this.submitBtn);
            this.GControls.Add(this.tiplbl);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StarRatingGuideForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = " ";
            this.ResumeLayout(false);
        }
    }
}
