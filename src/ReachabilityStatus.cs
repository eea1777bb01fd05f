    //No_Connection - No Internet Connection at all
    //WiFi_Limited - A WiFi networks is kinda sorta internetted very soft, mostly a speedtest.net strenth
    //WiFi_Full - A WiFi network is completely available and not charged
    //Mobile_Limited - Mobile Network that is charged and soft
    //Mobile_Full - Mobile Network that is charged and hard
    public enum ReachabilityStatus
    {
        /// <summary>
        /// The values go roughly from no link to full mobile.
        /// </summary>
        No_Connection,
        WiFi_Limited,
        WiFi_Full,
        Mobile_Limited,
        Mobile_Full
    }
