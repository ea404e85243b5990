namespace DrFone.OnlineRating
{
    partial class StarRatingControl
    {
        private System.ComponentModel.IContainer components = null;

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
            this.oneStar = new WUL.Ctrls.GCheckBox();
            this.twoStar = new WUL.Ctrls.GCheckBox();
            this.threeStar = new WUL.Ctrls.GCheckBox();
            this.fourStar = new WUL.Ctrls.GCheckBox();
            this.fiveStar = new WUL.Ctrls.GCheckBox();
            this.SuspendLayout();
            // 
            // oneStar
            // 
            this.oneStar.AutoSize = true;
            this.oneStar.Location = new System.Drawing.Point(0, 0);
            this.oneStar.Margin = new System.Windows.Forms.Padding(0);
            this.oneStar.Name = "oneStar";
            this.oneStar.Size = new System.Drawing.Size(48, 48);
            this.oneStar.SkinName = "BadReviewCheckBox";
            this.oneStar.TabStop = true;
            this.oneStar.Click += new System.EventHandler(this.oneStar_Click);
            // 
            // twoStar
            // 
            this.twoStar.AutoSize = true;
            this.twoStar.Location = new System.Drawing.Point(58, 0);
            this.twoStar.Margin = new System.Windows.Forms.Padding(0);
            this.twoStar.Name = "twoStar";
            this.twoStar.Size = new System.Drawing.Size(48, 48);
            this.twoStar.SkinName = "BadReviewCheckBox";
            this.twoStar.TabIndex = 1;
            this.twoStar.TabStop = true;
            this.twoStar.Click += new System.EventHandler(this.twoStar_Click);
            // 
            // threeStar
            // 
            this.threeStar.AutoSize = true;
            this.threeStar.Location = new System.Drawing.Point(116, 0);
            this.threeStar.Margin = new System.Windows.Forms.Padding(0);
            this.threeStar.Name = "threeStar";
            this.threeStar.Size = new System.Drawing.Size(48, 48);
            this.threeStar.SkinName = "PraiseCheckBox";
            this.threeStar.TabIndex = 2;
            this.threeStar.TabStop = true;
            this.threeStar.Click += new System.EventHandler(this.threeStar_Click);
            // 
            // fourStar
            // 
            this.fourStar.AutoSize = true;
            this.fourStar.Location = new System.Drawing.Point(174, 0);
            this.fourStar.Margin = new System.Windows.Forms.Padding(0);
            this.fourStar.Name = "fourStar";
            this.fourStar.Size = new System.Drawing.Size(48, 48);
            this.fourStar.SkinName = "PraiseCheckBox";
            this.fourStar.TabIndex = 3;
            this.fourStar.TabStop = true;
            this.fourStar.Click += new System.EventHandler(this.fourStar_Click);
            // 
            // fiveStar
            // 
            this.fiveStar.AutoSize = true;
            this.fiveStar.Location = new System.Drawing.Point(232, 0);
            this.fiveStar.Margin = new System.Windows.Forms.Padding(0);
            this.fiveStar.Name = "fiveStar";
            this.fiveStar.Size = new System.Drawing.Size(48, 48);
            this.fiveStar.SkinName = "PraiseCheckBox";
            this.fiveStar.TabIndex = 4;
            this.fiveStar.TabStop = true;
            this.fiveStar.Click += new System.EventHandler(this.fiveStar_Click);
            // 
            // StarRatingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(530, 343);
            this.GControls.Add(this.oneStar);
            this.GControls.Add(this.twoStar);
            this.GControls.Add(this.threeStar);
            this.GControls.Add(this.fourStar);
            this.GControls.Add(this.fiveStar);
            this.Name = "StarRatingControl";
            this.Size = new System.Drawing.Size(280, 48);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private WUL.Ctrls.GCheckBox oneStar;
        private WUL.Ctrls.GCheckBox twoStar;
        private WUL.Ctrls.GCheckBox threeStar;
        private WUL.Ctrls.GCheckBox fourStar;
        private WUL.Ctrls.GCheckBox fiveStar;
    }
}
