/*
 * Shows five star check boxes and turns a click, or a SetStar call, into a rating from 1 to 5.
 * Each click handler checks that star and every lower one, clears the higher ones, updates the
 * skins and raises RatingClick through DoRatingResult.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WUL.Ctrls;

namespace DrFone.OnlineRating
{
    [ToolboxItem(true)]
    public partial class StarRatingControl : GUserControl
    {
        public StarRatingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Values outside 1..5 are ignored. It calls the click handlers directly, so RatingClick
        /// fires just as it does for a user click.
        /// </summary>
        public void SetStar(int ratingStar)
        {
            switch (ratingStar)
            {
                case 1:
                    oneStar_Click(oneStar, null);
                    break;
                case 2:
                    twoStar_Click(twoStar, null);
                    break;
                case 3:
                    threeStar_Click(threeStar, null);
                    break;
                case 4:
                    fourStar_Click(fourStar, null);
                    break;
                case 5:
                    fiveStar_Click(fiveStar, null);
                    break;
                default:
                    break;
            }
        }
        private void oneStar_Click(object sender, EventArgs e)
        {
            oneStar.Checked = true;
            oneStar.SkinName = "BadReviewCheckBox";
            twoStar.Checked = false;
            threeStar.Checked = fourStar.Checked = fiveStar.Checked = false;
            DoRatingResult(1);
        }
        /// <summary>
        /// Only checked stars get a new skin, and unchecked ones keep theirs. After a three-star
        /// click and then a one-star click, star two stays on PraiseCheckBox while unchecked.
        /// </summary>
        private void twoStar_Click(object sender, EventArgs e)
        {
            oneStar.Checked = twoStar.Checked = true;
            oneStar.SkinName = twoStar.SkinName = "BadReviewCheckBox";

            threeStar.Checked = fourStar.Checked = fiveStar.Checked = false;
            DoRatingResult(2);
        }
        /// <summary>
        /// Three or more stars switch every checked star, including stars one and two, to
        /// PraiseCheckBox.
        /// </summary>
        private void threeStar_Click(object sender, EventArgs e)
        {
            oneStar.Checked = twoStar.Checked = threeStar.Checked = true;
            oneStar.SkinName = twoStar.SkinName = threeStar.SkinName = "PraiseCheckBox";

            fourStar.Checked = fiveStar.Checked = false;
            DoRatingResult(3);
        }
        private void fourStar_Click(object sender, EventArgs e)
        {
            oneStar.Checked = twoStar.Checked = threeStar.Checked = fourStar.Checked = true;
            oneStar.SkinName = twoStar.SkinName = threeStar.SkinName = fourStar.SkinName = "PraiseCheckBox";

            fiveStar.Checked = false;
            DoRatingResult(4);
        }
        private void fiveStar_Click(object sender, EventArgs e)
        {
            oneStar.Checked = twoStar.Checked = threeStar.Checked = fourStar.Checked = fiveStar.Checked = true;
            oneStar.SkinName = twoStar.SkinName = threeStar.SkinName = fourStar.SkinName = fiveStar.SkinName = "PraiseCheckBox";
            DoRatingResult(5);
        }

        /// <summary>
        /// Raised once per click or SetStar call, even when the rating has not changed.
        /// </summary>
        public event RatingResultEventHandler RatingClick;
        public void DoRatingResult(int ratingResult)
        {
            if (this.RatingClick != null)
            {
                this.RatingClick(this, new RatingResultArgs(ratingResult));
            }
        }
    }

    public delegate void RatingResultEventHandler(object sender, RatingResultArgs args);

    /// <summary>
    /// Carries the chosen star count, which is 1 to 5 when this control raises it.
    /// </summary>
    public class RatingResultArgs : EventArgs
    {
        public RatingResultArgs(int ratingResult)
        {
            this.RatingResult = ratingResult;
        }

        public int RatingResult
        {
            get;
            private set;
        }
    }
}
