using System;

namespace Setup
{
    /// <summary>
    /// The label's settings as Backoffice.RemoteConfig maps them from the back-office reply.
    /// </summary>
    public class LabelConfig
    {
        private bool? needsRenewal;

        public string Buylink { get; set; }
        public string Aboutus { get; set; }
        public string Support { get; set; }
        public string Linkafterinstall { get; set; }
        public string Linkafteruninstall { get; set; }
        public string Buyrenew { get; set; }
        public int SplashTime { get; set; }
        public bool ShowSplash { get; set; }
        public bool ForceUpdate { get; set; }
        public bool PushUpdate { get; set; }
        public string Bannerhometrial { get; set; }
        public string Bannerhomelinktrial { get; set; }
        public string Bannerhomepremium { get; set; }
        public string Bannerhomelinkpremium { get; set; }
        public string Bannerfix { get; set; }
        public string Bannerlinkfix { get; set; }
        public string PhoneNum { get; set; }
        public string ForcePopupGuid { get; set; }
        public string ForcePopupImage { get; set; }
        public string ForcePopupLink { get; set; }
        public int PushPopupTime { get; set; }
        public int WillExpireInDays { get; set; }

        /// <summary>
        /// Unless it was set, a renewal is due once the licence has no days left.
        /// </summary>
        public bool NeedsRenewal
        {
            get { return needsRenewal ?? WillExpireInDays <= 0; }
            set { needsRenewal = value; }
        }

        /// <summary>
        /// True for "1" or "true" in any case, else false.
        /// </summary>
        public bool ToBool(string text)
        {
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The whole number in the text, or int.MaxValue (no end) when it is not one.
        /// </summary>
        public int IntOrInfinite(string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : int.MaxValue;
        }

        /// <summary>
        /// A text that is no number leaves SplashTime as it is.
        /// </summary>
        public void SplashTimeStr(string text)
        {
            int value;
            if (int.TryParse(text, out value))
            {
                SplashTime = value;
            }
        }

        public void ShowSplashStr(string text)
        {
            ShowSplash = ToBool(text);
        }

        /// <summary>
        /// A text that is no number leaves PushPopupTime as it is.
        /// </summary>
        public void PushPopupTimeStr(string text)
        {
            int value;
            if (int.TryParse(text, out value))
            {
                PushPopupTime = value;
            }
        }
    }
}
