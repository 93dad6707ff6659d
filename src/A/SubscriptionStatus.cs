namespace A
{
    /// <summary>
    /// The licence states. The slot scan in NB sets them and MessageBoxHelper acts on them.
    /// </summary>
    public enum SubscriptionStatus : int {
        IDS_REQUEST_CERTIFICATE = 0,
        IDS_TRIAL = 1,
        IDS_TRIAL_EXPIRED = 2,
        IDS_REGISTERED = 3,
        IDS_UPGRADE_NEEDED = 4,
        IDS_UNLOCKED = 5,
        IDS_SUBSCRIPTION_EXPIRED = 6,
    }

    public enum PU : int {
        CA = 0,
        AA = 1,
    }

    /// <summary>
    /// The state of one product's licence, as NB reads it from the licence store.
    /// </summary>
    public class SubscriptionStatusInfo
    {
        public SubscriptionStatus Status;
        public int MinutesLeft;
        public string ActivationKey = string.Empty;
        public string User = string.Empty;
        public PU ActType;
    }
}
